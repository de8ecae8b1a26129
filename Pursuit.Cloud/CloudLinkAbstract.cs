/*
 * Wraps Amazon Cognito user pool calls for account sign-up, confirmation and password reset, and
 * links a signed-in user to a Cognito identity pool identity. The constructor builds a user pool
 * client with anonymous credentials, so these calls are sent unsigned. Each public method turns
 * selected service exceptions into AuthResult values. Any other exception reaches the caller.
 * Derived classes set AccountID and ClientID, call RetrieveCognitoIdentityIdAsync to store
 * credentials and IdentityID, and call ClearCognitoCredentials to drop them.
 */
using System;
using System.Threading.Tasks;

using Amazon;
using Amazon.Util;
using Amazon.Runtime;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;

namespace Pursuit.Cloud
{
    public abstract class CloudLinkAbstract
    {
        public string AWSRegion { get; } = "us-west-2";
        public string AWSClientId { get; } = "YOUR_APP_CLIENT_ID";
        public string AWSCognitoUserPoolId { get; } = "YOUR_USER_POOL_ID";
        public string AWSCognitoIdentityPoolId { get; } = "YOUR_IDENTITY_POOL_ID";
        /// <summary>
        /// The trailing slash matters: RetrieveCognitoIdentityIdAsync appends the user pool id
        /// directly to this value to build the Logins key.
        /// </summary>
        public string AWSCognitoIdentityProvider { get; } = "cognito-idp.us-west-2.amazonaws.com/";

        public RegionEndpoint AWSRegionEndpoint { get; } = RegionEndpoint.USWest2;

        /// <summary>
        /// The SDK's clock, adjusted for any skew it has detected between the local clock and AWS.
        /// </summary>
        public DateTime CorrectedUtcNow => AWSSDKUtils.CorrectedUtcNow;

        public AmazonCognitoIdentityProviderClient IdentityProviderClient { get; private set; }
        public CognitoAWSCredentials CognitoAWSCredentials { get; private set; }
        public string IdentityID { get; private set; }

        public long AccountID { get; protected set; }
        public int ClientID { get; protected set; }

        public CloudLinkAbstract()
        {
            // Anonymous credentials suffice because every user pool call in this class identifies
            // the app only by AWSClientId.
            IdentityProviderClient = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), AWSRegionEndpoint);
        }

        #region SIGN UP, LOG IN

        /// <summary>
        /// The email address is both the username and the "email" attribute. Only username-taken,
        /// invalid-parameter and rejected-password errors map to results; anything else throws.
        /// </summary>
        public async Task<AuthResult> SignUpAccountAsync(string emailAddress, string password)
        {
            AuthResult result;
            try
            {
                var request = new SignUpRequest { ClientId = AWSClientId, Username = emailAddress, Password = password };

                var emailAttribute = new AttributeType();
                emailAttribute.Name = "email";
                emailAttribute.Value = emailAddress;
                request.UserAttributes.Add(emailAttribute);

                await IdentityProviderClient.SignUpAsync(request);
                result = AuthResult.SignUpSuccessful;
            }
            catch (UsernameExistsException)
            {
                result = AuthResult.SignUpErrorUsernameExists;
            }
            catch (InvalidParameterException)
            {
                result = AuthResult.AuthenticationErrorInvalidParameter;
            }
            catch (InvalidPasswordException)
            {
                result = AuthResult.SignUpErrorPasswordUnacceptable;
            }

            return result;
        }

        /// <summary>
        /// Every exception, of any type, maps to ConfirmationCodeResendFailure, so this method
        /// never throws from the request.
        /// </summary>
        public async Task<AuthResult> ResendConfirmationCodeAsync(string username, string password)
        {
            AuthResult result;
            try
            {
                var request = new ResendConfirmationCodeRequest { ClientId = AWSClientId, Username = username };
                await IdentityProviderClient.ResendConfirmationCodeAsync(request);

                result = AuthResult.ConfirmationCodeResendSuccess;
            }
            catch
            {
                result = AuthResult.ConfirmationCodeResendFailure;
            }
            return result;
        }

        public async Task<AuthResult> ConfirmAccountAsync(string username, string confirmationCode)
        {
            try
            {
                var request = new ConfirmSignUpRequest { ClientId = AWSClientId, Username = username, ConfirmationCode = confirmationCode };
                await IdentityProviderClient.ConfirmSignUpAsync(request);
                return AuthResult.ConfirmationSuccessful;
            }
            catch (CodeMismatchException)
            {
                return AuthResult.ConfirmationErrorCodeDoesntMatch;
            }
            catch (ExpiredCodeException)
            {
                return AuthResult.ConfirmationErrorCodeExpired;
            }
            catch (UserNotFoundException)
            {
                return AuthResult.UserNotFound;
            }
            catch (NotAuthorizedException excep)
            {
                // A NotAuthorizedException is told apart by its message text; only one containing
                // "not UNCONFIRMED" maps to a result, and every other one is rethrown.
                if (excep.Message.Contains("not UNCONFIRMED"))
                {
                    return AuthResult.ConfirmationErrorNotUnconfirmed;
                }
                throw excep;
            }
        }

        /// <summary>
        /// Only UserNotFoundException is mapped; other service errors reach the caller.
        /// </summary>
        public async Task<AuthResult> RequestPasswordResetAsync(string username)
        {
            AuthResult result;
            try
            {
                var request = new ForgotPasswordRequest { ClientId = AWSClientId, Username = username };
                await IdentityProviderClient.ForgotPasswordAsync(request);

                result = AuthResult.PasswordResetRequestSuccessful;
            }
            catch (UserNotFoundException)
            {
                result = AuthResult.UserNotFound;
            }
            return result;
        }

        /// <summary>
        /// Mismatched or expired codes and unknown users map to results; other errors, such as a
        /// rejected new password, throw.
        /// </summary>
        public async Task<AuthResult> ConfirmPasswordResetAsync(string username, string confirmationCode, string newPassword)
        {
            AuthResult result;
            try
            {
                var request = new ConfirmForgotPasswordRequest { ClientId = AWSClientId, Username = username, ConfirmationCode = confirmationCode, Password = newPassword };
                await IdentityProviderClient.ConfirmForgotPasswordAsync(request);

                result = AuthResult.PasswordResetRequestSuccessful;
            }
            catch (UserNotFoundException)
            {
                result = AuthResult.UserNotFound;
            }
            catch (CodeMismatchException)
            {
                result = AuthResult.ConfirmationErrorCodeDoesntMatch;
            }
            catch (ExpiredCodeException)
            {
                result = AuthResult.ConfirmationErrorCodeExpired;
            }
            return result;
        }

        #endregion

        #region Cognito Identity

        /// <summary>
        /// Credentials are stored before the request, so they stay set even if GetIdAsync throws,
        /// while IdentityID changes only on success. The agent client is disposed when the method
        /// ends.
        /// </summary>
        protected async Task RetrieveCognitoIdentityIdAsync(string authIdToken, CognitoAWSCredentials cognitoAWSCredentials)
        {
            CognitoAWSCredentials = cognitoAWSCredentials;
            using AmazonCognitoIdentityClient agent = new AmazonCognitoIdentityClient(CognitoAWSCredentials, AWSRegionEndpoint);
            var idRequest = new Amazon.CognitoIdentity.Model.GetIdRequest();
            idRequest.IdentityPoolId = AWSCognitoIdentityPoolId;
            // The Logins key is the provider prefix followed by the user pool id, and its value is
            // the user pool ID token.
            idRequest.Logins.Add(AWSCognitoIdentityProvider + AWSCognitoUserPoolId, authIdToken);
            var idResult = await agent.GetIdAsync(idRequest);
            this.IdentityID = idResult.IdentityId;
        }

        protected void ClearCognitoCredentials()
        {
            // The null check lets this run before any retrieval or twice in a row.
            CognitoAWSCredentials?.Clear();
            CognitoAWSCredentials = null;

            IdentityID = null;
        }

        #endregion
    }
}
