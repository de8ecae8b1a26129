/*
 * Runs the account screen from the account state that AppCore.CloudLink reports. Each command does
 * its account action and then calls RefreshView, which recomputes the visibilities, command
 * prompts, status texts and the email field from that state, then raises OnUpdateView. Every cloud
 * request goes through RunCloudAsync, which keeps BusyIndication on for the duration of the call
 * and writes the outcome through SetMessage. Bound properties raise PropertyChanged through Set,
 * and only when the value really changes. In onboarding mode, a successful log in, starting
 * without an account or picking a data file ends set-up through AppCore.AccountSetupCompleted;
 * outside it, a log in sets up the cloud link and syncs straight away.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Pursuit.Cloud;

namespace Pursuit.Core.ViewModel
{
    /// <summary>
    /// View model of the account view (onboarding and Settings → Account): the cloud account's
    /// sign-up, confirmation, log in/out, and the start without an account or with the existing data file.
    /// </summary>
    public class AccountSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoked at the very end of RefreshView, after every value it sets has been assigned.
        /// </summary>
        public AccountSettingsViewModelEventHandler OnUpdateView { get; set; }

        /// <summary>
        /// When true, RefreshView shows the start-without-account and select-data-file commands
        /// while logged out, and a successful LogInAsync completes account set-up instead of
        /// setting up the link and syncing.
        /// </summary>
        public bool UserOnboardingMode { get; set; }

        /// <summary>
        /// This property raises no PropertyChanged. SetMessage assigns it before MessageValue, so
        /// it is already current when MessageValue's change is raised; if the text stays the same,
        /// a new tone alone raises nothing.
        /// </summary>
        public MessageTone MessageTone { get; private set; } = MessageTone.Info;

        #region Bound properties

        /// <summary>
        /// These initial field values equal what RefreshView sets for a logged-out account outside
        /// onboarding mode, so the view is consistent before the first refresh.
        /// </summary>
        string _MessageValue = "";
        public string MessageValue { get { return _MessageValue; } private set { Set(ref _MessageValue, value); } }

        string _EmailAddressInputPrompt = "Email address";
        public string EmailAddressInputPrompt { get { return _EmailAddressInputPrompt; } private set { Set(ref _EmailAddressInputPrompt, value); } }
        string _EmailAddressInput = "";
        /// <summary>
        /// A null value is stored as "", here and in the other two input setters, so the Length
        /// checks in RefreshView, ConfirmAccountAsync and IsCredentialsInputSet never see null.
        /// </summary>
        public string EmailAddressInput { get { return _EmailAddressInput; } set { Set(ref _EmailAddressInput, value ?? ""); } }
        bool _EmailAddressInputEditable = true;
        public bool EmailAddressInputEditable { get { return _EmailAddressInputEditable; } private set { Set(ref _EmailAddressInputEditable, value); } }

        string _ConfirmationCodeInputPrompt = "Confirmation code (sent to your email address)";
        public string ConfirmationCodeInputPrompt { get { return _ConfirmationCodeInputPrompt; } private set { Set(ref _ConfirmationCodeInputPrompt, value); } }
        string _ConfirmationCodeInput = "";
        public string ConfirmationCodeInput { get { return _ConfirmationCodeInput; } set { Set(ref _ConfirmationCodeInput, value ?? ""); } }
        bool _ConfirmationCodeInputVisibility;
        public bool ConfirmationCodeInputVisibility { get { return _ConfirmationCodeInputVisibility; } private set { Set(ref _ConfirmationCodeInputVisibility, value); } }

        string _PasswordInputPrompt = "Password";
        public string PasswordInputPrompt { get { return _PasswordInputPrompt; } private set { Set(ref _PasswordInputPrompt, value); } }
        string _PasswordInput = "";
        public string PasswordInput { get { return _PasswordInput; } set { Set(ref _PasswordInput, value ?? ""); } }
        bool _PasswordInputVisibility = true;
        public bool PasswordInputVisibility { get { return _PasswordInputVisibility; } private set { Set(ref _PasswordInputVisibility, value); } }

        string _CloudLinkStatusValue = "";
        public string CloudLinkStatusValue { get { return _CloudLinkStatusValue; } private set { Set(ref _CloudLinkStatusValue, value); } }
        bool _CloudLinkStatusVisibility;
        public bool CloudLinkStatusVisibility { get { return _CloudLinkStatusVisibility; } private set { Set(ref _CloudLinkStatusVisibility, value); } }
        string _LastSyncTimeValue = "";
        public string LastSyncTimeValue { get { return _LastSyncTimeValue; } private set { Set(ref _LastSyncTimeValue, value); } }

        string _ResendConfirmationCodeCommandPrompt = "Resend Code";
        public string ResendConfirmationCodeCommandPrompt { get { return _ResendConfirmationCodeCommandPrompt; } private set { Set(ref _ResendConfirmationCodeCommandPrompt, value); } }

        string _CreateConfirmNewAccountCommandPrompt = "Create Account";
        public string CreateConfirmNewAccountCommandPrompt { get { return _CreateConfirmNewAccountCommandPrompt; } private set { Set(ref _CreateConfirmNewAccountCommandPrompt, value); } }
        bool _CreateConfirmNewAccountCommandVisibility = true;
        public bool CreateConfirmNewAccountCommandVisibility { get { return _CreateConfirmNewAccountCommandVisibility; } private set { Set(ref _CreateConfirmNewAccountCommandVisibility, value); } }

        string _CancelNewAccountCommandPrompt = "Cancel";
        public string CancelNewAccountCommandPrompt { get { return _CancelNewAccountCommandPrompt; } private set { Set(ref _CancelNewAccountCommandPrompt, value); } }
        bool _CancelNewAccountCommandVisibility;
        public bool CancelNewAccountCommandVisibility { get { return _CancelNewAccountCommandVisibility; } private set { Set(ref _CancelNewAccountCommandVisibility, value); } }

        string _SynchronizeCommandPrompt = "Sync Now";
        public string SynchronizeCommandPrompt { get { return _SynchronizeCommandPrompt; } private set { Set(ref _SynchronizeCommandPrompt, value); } }
        bool _SynchronizeCommandVisibility;
        public bool SynchronizeCommandVisibility { get { return _SynchronizeCommandVisibility; } private set { Set(ref _SynchronizeCommandVisibility, value); } }

        string _LogInOutCommandPrompt = "Log In";
        public string LogInOutCommandPrompt { get { return _LogInOutCommandPrompt; } private set { Set(ref _LogInOutCommandPrompt, value); } }
        bool _LogInOutCommandVisibility = true;
        public bool LogInOutCommandVisibility { get { return _LogInOutCommandVisibility; } private set { Set(ref _LogInOutCommandVisibility, value); } }

        string _StartWithoutAccountCommandPrompt = "Start without an account";
        public string StartWithoutAccountCommandPrompt { get { return _StartWithoutAccountCommandPrompt; } private set { Set(ref _StartWithoutAccountCommandPrompt, value); } }
        bool _StartWithoutAccountCommandVisibility;
        public bool StartWithoutAccountCommandVisibility { get { return _StartWithoutAccountCommandVisibility; } private set { Set(ref _StartWithoutAccountCommandVisibility, value); } }

        string _SelectDataFileCommandPrompt = "Select data file";
        public string SelectDataFileCommandPrompt { get { return _SelectDataFileCommandPrompt; } private set { Set(ref _SelectDataFileCommandPrompt, value); } }
        bool _SelectDataFileCommandVisibility;
        public bool SelectDataFileCommandVisibility { get { return _SelectDataFileCommandVisibility; } private set { Set(ref _SelectDataFileCommandVisibility, value); } }

        bool _BusyIndication;
        public bool BusyIndication { get { return _BusyIndication; } private set { Set(ref _BusyIndication, value); } }

        #endregion

        #region Commands

        /// <summary>
        /// Create Account (signs up, then asks for the confirmation code), or Confirm Account (with the code).
        /// </summary>
        public async Task CreateConfirmNewAccountCommand()
        {
            // Only ConfirmAccount means confirm; any other state signs up. RefreshView shows this
            // button only when logged out or confirming.
            if (AppCore.CloudLink.AccountState == AccountState.ConfirmAccount)
                await ConfirmAccountAsync();
            else
                await SignUpAccountAsync();
            // Runs whether the action succeeded, failed or returned early on missing input, so the
            // controls match whatever state the cloud link now reports.
            RefreshView();
        }

        public async Task ResendConfirmationCodeCommand()
        {
            // Uses the address stored on the cloud link, because the email field is read-only
            // while confirming. The result only becomes a message through RunCloudAsync.
            await RunCloudAsync(() => AppCore.CloudLink.ResendConfirmationCodeAsync(AppCore.CloudLink.AccountEmailAddress, PasswordInput));
            RefreshView();
        }

        public Task CancelNewAccountCommand()
        {
            // EmailAddressInput is not cleared here; RefreshView replaces it only if the state is
            // not logged out or the field is empty.
            AppCore.CloudLink.ClearAccountCredentials();
            ConfirmationCodeInput = "";
            PasswordInput = "";
            SetMessage("", MessageTone.Info);
            RefreshView();
            return Task.CompletedTask;
        }

        public async Task LogInOutCommand()
        {
            // A log-in attempt is made for any state other than LoggedIn, which covers both logged
            // out and password prompt; the button is hidden while confirming.
            if (AppCore.CloudLink.AccountState == AccountState.LoggedIn)
                LogOut();
            else
                await LogInAsync(UserAccountSetupType.LogInExistingAccount);
            RefreshView();
        }

        public async Task SynchronizeCommand()
        {
            await AppCore.CloudSyncAsync();
            // Success is read from AppCore.CloudLinkState after the sync, not from the call
            // itself, and CloudLinkStateText names the failure in the message.
            if (AppCore.CloudLinkState == CloudLinkState.LoggedIn)
                SetMessage("Synchronized.", MessageTone.Success);
            else
                SetMessage("Synchronization failed: " + AppCore.CloudLinkStateText + ".", MessageTone.Error);
            RefreshView();
        }

        public Task StartWithoutAccountCommand()
        {
            // Creates and initializes the data store, then seeds it, and only after that reports
            // set-up as done without a cloud account.
            OpenOrCreateDataFile();
            AppCore.DeviceStore.SeedNewDataStore();
            AppCore.AccountSetupCompleted(UserAccountSetupType.ProceedWithoutCloudAccount);
            RefreshView();
            return Task.CompletedTask;
        }

        public Task SelectDataFileCommand()
        {
            try
            {
                // Any exception ends the command with an error message showing the combined path,
                // for example "/data" and "pursuit.db" give "/data/pursuit.db", and set-up stays
                // incomplete.
                AppCore.Device.OpenDataFile();
            }
            catch (Exception ex)
            {
                Logger.Info(ex.Message);
                SetMessage("No data file could be opened at " + Path.Combine(AppCore.Device.DataFilePath, AppCore.Device.DataFileName) + ".", MessageTone.Error);
                RefreshView();
                return Task.CompletedTask;
            }
            // Reached only when OpenDataFile returned without throwing.
            AppCore.AccountSetupCompleted(UserAccountSetupType.SpecifyExistingDataFile);
            RefreshView();
            return Task.CompletedTask;
        }

        public Task CloseCommand()
        {
            // Clears only the secret inputs and the message; the email field and the account state
            // are left as they are.
            ConfirmationCodeInput = "";
            PasswordInput = "";
            SetMessage("", MessageTone.Info);
            RefreshView();
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Sets every bound value from the account's state.
        /// </summary>
        public void RefreshView()
        {
            var accountState = AppCore.CloudLink.AccountState;
            bool loggedIn = accountState == AccountState.LoggedIn;
            bool confirming = accountState == AccountState.ConfirmAccount;
            bool prompting = accountState == AccountState.PasswordPrompt;
            // Any state other than these three counts as logged out, so it gets the sign-up and
            // log-in controls and an editable email field.
            bool loggedOut = !loggedIn && !confirming && !prompting;

            // Outside the logged-out state the field always mirrors the stored address. While
            // logged out, a typed address is kept and only an empty field is filled from the cloud
            // link.
            if (!loggedOut || EmailAddressInput.Length == 0)
                EmailAddressInput = AppCore.CloudLink.AccountEmailAddress;
            EmailAddressInputEditable = loggedOut;

            ConfirmationCodeInputVisibility = confirming;
            PasswordInputVisibility = !loggedIn;

            CloudLinkStatusVisibility = loggedIn;
            CloudLinkStatusValue = "Status: " + AppCore.CloudLinkStateText;
            // default(DateTime) means no sync has happened yet. Otherwise the friendly date is
            // followed by a 24-hour time such as 14:05:09.
            LastSyncTimeValue = "Last sync: " + (AppCore.LastSyncTimeUtc == default(DateTime) ? "never" :
                AppCore.LastSyncLocalTime.ToStringUserFriendly() + " " + AppCore.LastSyncLocalTime.ToString("HH:mm:ss"));

            // Resulting controls by state: logged out shows Create Account and Log In; confirming
            // shows Confirm Account and Cancel without Log In; password prompt shows Cancel and
            // Log In; logged in shows Sync Now and Log Out.
            CreateConfirmNewAccountCommandVisibility = loggedOut || confirming;
            CreateConfirmNewAccountCommandPrompt = confirming ? "Confirm Account" : "Create Account";
            CancelNewAccountCommandVisibility = confirming || prompting;
            SynchronizeCommandVisibility = loggedIn;
            LogInOutCommandVisibility = !confirming;
            LogInOutCommandPrompt = loggedIn ? "Log Out" : "Log In";
            // Both onboarding-only commands appear together, and only while logged out.
            StartWithoutAccountCommandVisibility = UserOnboardingMode && loggedOut;
            SelectDataFileCommandVisibility = UserOnboardingMode && loggedOut;

            OnUpdateView?.Invoke();
        }

        #region Account actions

        async Task SignUpAccountAsync()
        {
            // A missing address or password has already been reported by IsCredentialsInputSet.
            if (!IsCredentialsInputSet())
                return;
            // The address is captured before the await, so the address stored on success is the
            // one that was sent, even if the field changes during the call.
            string emailAddress = EmailAddressInput;
            var result = await RunCloudAsync(() => AppCore.CloudLink.SignUpAccountAsync(emailAddress, PasswordInput));
            // A null result, from a thrown call, is never equal to SignUpSuccessful, so failures
            // change nothing here.
            if (result == AuthResult.SignUpSuccessful)
            {
                AppCore.CloudLink.AccountEmailAddress = emailAddress;
                // PasswordInput is left as typed, which lets ConfirmAccountAsync log in right
                // after the confirmation.
                AppCore.CloudLink.AccountPassword = "";
                ConfirmationCodeInput = "";
            }
        }

        async Task ConfirmAccountAsync()
        {
            var result = await RunCloudAsync(() => AppCore.CloudLink.ConfirmAccountAsync(AppCore.CloudLink.AccountEmailAddress, ConfirmationCodeInput));
            // An already-confirmed account counts as confirmed, so the user can go on to log in;
            // any other result, or null from a thrown call, stops here.
            if (result != AuthResult.ConfirmationSuccessful && result != AuthResult.ConfirmationErrorNotUnconfirmed)
                return;

            ConfirmationCodeInput = "";
            // The address is copied into the field before the credentials are cleared, because
            // LogInAsync reads it from EmailAddressInput.
            EmailAddressInput = AppCore.CloudLink.AccountEmailAddress;
            AppCore.CloudLink.ClearAccountCredentials();
            // If the password from sign-up is still typed, the user is logged in at once as a new
            // account; otherwise they are asked to log in.
            if (PasswordInput.Length > 0)
                await LogInAsync(UserAccountSetupType.SignUpNewAccount);
            else
                SetMessage("Account confirmed. Enter your password and log in.", MessageTone.Success);
        }

        async Task LogInAsync(UserAccountSetupType userAccountSetupType)
        {
            if (!IsCredentialsInputSet())
                return;
            string emailAddress = EmailAddressInput;
            var result = await RunCloudAsync(() => AppCore.CloudLink.AuthenticateAccountAsync(emailAddress, PasswordInput));
            // A failure or null result keeps the typed password for another try.
            if (result != AuthResult.AuthenticationSuccessful)
                return;

            PasswordInput = "";
            if (UserOnboardingMode)
            {
                // the set-up's background sync logs in with the saved credentials, registers this install and syncs
                OpenOrCreateDataFile();
                AppCore.AccountSetupCompleted(userAccountSetupType);
            }
            else
            {
                // The cloud link is set up before the sync is started.
                await AppCore.SetUpCloudLinkAsync();
                await AppCore.CloudSyncAsync();
            }
        }

        void LogOut()
        {
            AppCore.CloudLink.ClearAccountCredentials();
            // The state is set directly. The calling command refreshes the view afterwards.
            AppCore.SetCloudLinkState(CloudLinkState.LoggedOut);
            EmailAddressInput = "";
            PasswordInput = "";
            SetMessage("Logged out.", MessageTone.Info);
        }

        /// <summary>
        /// The data file at the device's data file path, created and set up when there is none.
        /// </summary>
        static void OpenOrCreateDataFile()
        {
            // Both StartWithoutAccountCommand and the onboarding branch of LogInAsync go through
            // this method.
            AppCore.Device.CreateNewDataFile();
            AppCore.DeviceStore.InitializeNewDataStore();
        }

        /// <summary>
        /// An email address and a password are typed; if not, says which is missing.
        /// </summary>
        bool IsCredentialsInputSet()
        {
            // The address is checked first. With both fields empty, only "Enter your email
            // address." is shown.
            if (EmailAddressInput.Length == 0)
                SetMessage(GetAuthResultMessage(AuthResult.LogInErrorEmailAddressNotSet), MessageTone.Error);
            else if (PasswordInput.Length == 0)
                SetMessage(GetAuthResultMessage(AuthResult.LogInErrorPasswordNotSet), MessageTone.Error);
            else
                return true;
            return false;
        }

        /// <summary>
        /// Runs the cloud call with the busy indication on, and shows its result.
        /// </summary>
        async Task<AuthResult?> RunCloudAsync(Func<Task<AuthResult>> cloudCall)
        {
            // Stays null if the call throws; callers treat null as a failure because it matches no
            // AuthResult value.
            AuthResult? result = null;
            BusyIndication = true;
            try
            {
                result = await cloudCall();
                SetMessage(GetAuthResultMessage(result.Value), IsSuccess(result.Value) ? MessageTone.Success : MessageTone.Error);
            }
            catch (Exception ex)
            {
                // The exception is logged and shown as a message, not rethrown, so callers only
                // see the null result.
                Logger.Error("Cloud account request failed.", ex);
                SetMessage("The cloud account service could not be reached: " + ex.Message, MessageTone.Error);
            }
            finally
            {
                // Runs even when the call throws, so the busy indication cannot stay on.
                BusyIndication = false;
            }
            return result;
        }

        static bool IsSuccess(AuthResult result)
        {
            // ConfirmationErrorNotUnconfirmed is shown in error tone, although ConfirmAccountAsync
            // goes on with it; that message is then replaced by the log-in result or the
            // confirmation text.
            return result == AuthResult.SignUpSuccessful || result == AuthResult.ConfirmationCodeResendSuccess ||
                   result == AuthResult.ConfirmationSuccessful || result == AuthResult.PasswordResetRequestSuccessful ||
                   result == AuthResult.AuthenticationSuccessful;
        }

        static string GetAuthResultMessage(AuthResult result)
        {
            switch (result)
            {
                case AuthResult.SignUpSuccessful: return "Account created. Enter the confirmation code sent to your email address.";
                case AuthResult.SignUpErrorUsernameExists: return "An account already exists for this email address. Log in instead.";
                case AuthResult.SignUpErrorPasswordUnacceptable: return "This email address or password is not acceptable. Use a valid email address and a longer password.";
                case AuthResult.ConfirmationCodeResendSuccess: return "A new confirmation code was sent to your email address.";
                case AuthResult.ConfirmationCodeResendFailure: return "The confirmation code could not be sent. Try again later.";
                case AuthResult.ConfirmationSuccessful: return "Account confirmed.";
                case AuthResult.UserNotFound: return "No account was found for this email address.";
                case AuthResult.ConfirmationErrorCodeDoesntMatch: return "The confirmation code doesn't match. Check it and try again.";
                case AuthResult.ConfirmationErrorCodeExpired: return "The confirmation code has expired. Resend the code to get a new one.";
                case AuthResult.ConfirmationErrorNotUnconfirmed: return "This account is already confirmed.";
                case AuthResult.LogInErrorEmailAddressNotSet: return "Enter your email address.";
                case AuthResult.LogInErrorPasswordNotSet: return "Enter your password.";
                case AuthResult.PasswordResetRequestSuccessful: return "A password reset code was sent to your email address.";
                case AuthResult.AuthenticationSuccessful: return "Logged in.";
                case AuthResult.AuthenticationErrorUserNotFound: return "No account was found for this email address.";
                case AuthResult.AuthenticationErrorIncorrectUsernameOrPassword: return "Incorrect email address or password.";
                case AuthResult.AuthenticationErrorInvalidParameter: return "The email address or password is not valid.";
                case AuthResult.AuthenticationErrorNotAuthorized: return "Log in refused. Check your email address and password.";
                case AuthResult.AuthenticationErrorNullResponseReceived: return "The cloud account service did not answer. Try again later.";
                // Any result without its own text shows its enum name.
                default: return result.ToString();
            }
        }

        void SetMessage(string message, MessageTone tone)
        {
            // The tone is set first because only MessageValue notifies the view.
            MessageTone = tone;
            MessageValue = message;
        }

        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static Equals also handles null and compares strings by value, so assigning the
            // same text raises no event; CallerMemberName supplies the calling property's name.
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
