/*
 * Keeps the account email and password in saved settings and uses them to log in to cloud storage.
 * Authentication runs a Cognito SRP sign-in against the user pool, then gets an identity ID
 * through inherited CloudSync members. Credentials are saved only after both steps succeed. The
 * stored password also marks state: empty means the account awaits confirmation, and the literal
 * "PROMPT" means a saved password was rejected and must be entered again. AccountState turns these
 * values into UI state, and BackgroundLogInAccountAsync uses them at startup to decide whether to
 * try a login.
 */
using Amazon;
using Amazon.CognitoIdentityProvider;
using Pursuit.Cloud;
using Pursuit.Core;
using Pursuit.XamForms.Helpers;
using System;
using System.Threading.Tasks;

namespace Pursuit.macOS
{
    /// <summary>
    /// Implementation of ICloudLinkAdapter for macOS
    /// </summary>
    public class CloudLinkAdapter : CloudSync, ICloudLinkAdapter
    {
        #region account credentials

        public string InstallID { get { return "iOS-001"; } }
        public string InstallDescription { get; }
        public string DeviceID { get; }
        public string DeviceDescription { get; }

        /// <summary>
        /// Accessor to saved account email address.
        /// </summary>
        public string AccountEmailAddress
        {
            get { return Settings.AccountEmailAddress; }
            set { Settings.AccountEmailAddress = value; }
        }

        /// <summary>
        /// Accessor to saved account password.
        /// </summary>
        public string AccountPassword
        {
            get { return Settings.AccountPassword; }
            set { Settings.AccountPassword = value; }
        }

        /// <summary>
        /// AccountState - used in settings, returns settings AccountEmailAddress and AccountPassword status to determine UI function.
        /// None - no email address or password, user can create
        /// </summary>
        public AccountState AccountState
        {
            // Checks run in order, so a set IdentityID wins over anything stored. For example,
            // email set, password "secret" and no IdentityID gives CreateAccount, because only an
            // empty password or "PROMPT" leads to the other states.
            get
            {
                if (IdentityID != null)
                {
                    return AccountState.LoggedIn;
                }

                if (AccountEmailAddress.Length > 0 && AccountPassword.Length == 0)
                {
                    return AccountState.ConfirmAccount;
                }

                if (AccountEmailAddress.Length > 0 && AccountPassword == "PROMPT")
                {
                    return AccountState.PasswordPrompt;
                }

                return AccountState.CreateAccount;
            }
        }

        public string AccountStateText
        {
            get
            {
                switch (AccountState)
                {
                    case AccountState.LoggedIn: return AccountEmailAddress;
                    case AccountState.CreateAccount: return "Create Account";
                    case AccountState.ConfirmAccount: return "Confirm Account";
                    case AccountState.PasswordPrompt: return "Password required";
                    default: return AccountState.ToString();
                }
            }
        }

        /// <summary>
        /// Authenticate with Cognito UserPool and login to the Cognito Identity Pool. Every call to Login UserPool
        /// clears the cached cloud credentials.
        /// </summary>
        /// <param name="accountEmailAddress"></param>
        /// <param name="accountPassword"></param>
        /// <returns></returns>
        public async Task<AuthResult> AuthenticateAccountAsync(string accountEmailAddress, string accountPassword)
        {
            // Cached credentials are cleared before any network call, so a failed attempt leaves
            // none from an earlier login.
            CognitoAWSCredentials?.Clear();

            // The pool gets a lower-cased user name, while the address saved on success keeps the
            // caller's casing.
            var user = new Amazon.Extensions.CognitoAuthentication.CognitoUser(
                accountEmailAddress.ToLower(),
                AWSClientId,
                new Amazon.Extensions.CognitoAuthentication.CognitoUserPool(AWSCognitoUserPoolId, AWSClientId, IdentityProviderClient), IdentityProviderClient);

            try
            {
                var authResponse = await user.StartWithSrpAuthAsync(
                    new Amazon.Extensions.CognitoAuthentication.InitiateSrpAuthRequest()
                    {
                        Password = accountPassword,
                    });

                if (authResponse != null && authResponse.AuthenticationResult != null)
                {
                    await RetrieveCognitoIdentityIdAsync(
                        authResponse.AuthenticationResult.IdToken,
                        user.GetCognitoAWSCredentials(AWSCognitoIdentityPoolId, IdentityProviderClient.Config.RegionEndpoint));

                    // Saved only after the identity ID step completes, so a failure there keeps
                    // the previous email and password. Exceptions other than the two caught below
                    // reach the caller.
                    AccountEmailAddress = accountEmailAddress;
                    AccountPassword = accountPassword;
                    return AuthResult.AuthenticationSuccessful;
                }
                return AuthResult.AuthenticationErrorNullResponseReceived;
            }
            catch (Amazon.CognitoIdentityProvider.Model.UserNotFoundException)
            {
                return AuthResult.AuthenticationErrorUserNotFound;
            }
            catch (Amazon.CognitoIdentityProvider.Model.NotAuthorizedException)
            {
                return AuthResult.AuthenticationErrorIncorrectUsernameOrPassword;
            }
        }

        /// <summary>
        /// Register Client
        /// </summary>
        /// <returns></returns>
        public async Task RegisterClientAsync()
        {
            GetAccountClientID();

            // A zero in either ID after GetAccountClientID counts as unregistered and triggers
            // registration through CloudStore; otherwise nothing is sent.
            if (AccountID == 0 || ClientID == 0)
            {
                var cloudStore = new CloudStore(this);
                await cloudStore.RegisterClientAsync();
            }
        }


        /// <summary>
        /// CALLED BY SESSION @STARTUP
        /// </summary>
        /// <returns></returns>
        public async Task<AuthResult> BackgroundLogInAccountAsync()
        {
            // Checked in order; the "PROMPT" case returns the wrong-password result without
            // contacting the service.
            if (AccountEmailAddress.Length == 0) 
            {
                return AuthResult.LogInErrorEmailAddressNotSet;
            }

            if (AccountPassword.Length == 0)
            {
                return AuthResult.LogInErrorPasswordNotSet;
            }

            if (AccountPassword == "PROMPT")
            {
                return AuthResult.AuthenticationErrorIncorrectUsernameOrPassword;
            }

            var authResult = await AuthenticateAccountAsync(AccountEmailAddress, AccountPassword);
            if (authResult == AuthResult.AuthenticationErrorIncorrectUsernameOrPassword)
            {
                // Marking the password "PROMPT" stops later startups from retrying it and makes
                // AccountState report PasswordPrompt.
                AccountPassword = "PROMPT";
            }

            return authResult;
        }

        /// <summary>
        /// Empty strings rather than null, so the Length checks in AccountState and
        /// BackgroundLogInAccountAsync still work afterwards.
        /// </summary>
        public void ClearAccountCredentials()
        {
            AccountEmailAddress = "";
            AccountPassword = "";
            ClearCognitoCredentials();
        }

        #endregion

    }
}
