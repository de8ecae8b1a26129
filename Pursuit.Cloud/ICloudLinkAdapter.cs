/*
 * Declares the contract for a cloud link: AWS region and Cognito settings, account email and
 * password credentials, and account sign-up, confirmation, password reset and log-in. It also
 * covers registering this install and device as a client, reading the account state, and
 * synchronizing. Every account method returns an AuthResult code rather than throwing for expected
 * outcomes.
 */
using System;
using System.Threading.Tasks;

namespace Pursuit.Cloud
{
    public interface ICloudLinkAdapter
    {
        // AWS SDK
        string AWSRegion { get; }
        string AWSClientId { get; }
        string AWSCognitoUserPoolId { get; }
        string AWSCognitoIdentityPoolId { get; }
        string AWSCognitoIdentityProvider { get; }
        Amazon.RegionEndpoint AWSRegionEndpoint { get; }
        DateTime CorrectedUtcNow { get; }
        Amazon.CognitoIdentityProvider.AmazonCognitoIdentityProviderClient IdentityProviderClient { get; }
        Amazon.CognitoIdentity.CognitoAWSCredentials CognitoAWSCredentials { get; }

        // EMAIL ADDRESS / PASSWORD CREDENTIALS
        string AccountEmailAddress { get; set; }
        string AccountPassword { get; set; }
        string IdentityID { get; }

        // METHODS
        Task<AuthResult> SignUpAccountAsync(string accountEmailAddress, string accountPassword);
        Task<AuthResult> ResendConfirmationCodeAsync(string accountEmailAddress, string accountPassword);
        Task<AuthResult> ConfirmAccountAsync(string accountEmailAddress, string confirmationCode);
        Task<AuthResult> RequestPasswordResetAsync(string accountEmailAddress);
        Task<AuthResult> ConfirmPasswordResetAsync(string accountEmailAddress, string confirmationCode, string newPassword);
        Task<AuthResult> AuthenticateAccountAsync(string accountEmailAddress, string accountPassword);
        /// <summary>
        /// Takes no arguments, so it has to rely on credentials already held by the adapter, such
        /// as AccountEmailAddress and AccountPassword.
        /// </summary>
        Task<AuthResult> BackgroundLogInAccountAsync();
        void ClearAccountCredentials();

        // CLIENT
        long AccountID { get; }
        int ClientID { get; }
        string InstallID { get; }
        string InstallDescription { get; }
        string DeviceID { get; }
        string DeviceDescription { get; }

        // METHODS
        Task RegisterClientAsync();
        void GetAccountClientID();
        /// <summary>
        /// The parameters use the same types as AccountID (long) and ClientID (int), which are also
        /// the types of CloudAccount.ID and CloudClient.ID.
        /// </summary>
        void SetAccountClientID(long accountID, int clientID);
        /// <summary>
        /// Takes a long local ID and returns a string, matching CloudWob, whose LocalID is a long
        /// and whose ID is a string.
        /// </summary>
        string GetCloudWobID(long localID);

        // SYNCHRONIZATION
        AccountState AccountState { get; }
        string AccountStateText { get; }

        /// <summary>
        /// Returns a DateTime, the same type as the Cr index key on CloudChangeset.
        /// </summary>
        DateTime GetLastChangesetTimestamp();

        Task SynchronizeAsync();
    }
}
