/*
 * Holds the session-wide state in static members: the user, memory and device stores, device and
 * UI adapters, cloud link, session state and cloud-link state. Initialize must run first, because
 * later calls use Device, UIManager and CloudLink. SetupAccount or AccountSetupCompleted then
 * loads the data file and starts a cloud sync without waiting for it. A periodic timer callback
 * updates the calendar, auto-flushes and retries syncs. Every session event goes through
 * RaiseEvent, which lets MemStore handle some of them before passing each one to the UI manager.
 */
using Pursuit.Cloud;
using System;
using System.Threading.Tasks;

namespace Pursuit.Core
{
    public static class AppCore
    {
        public const string ProductName = "Pursuit.app";
        public const string ProductSlug = "Pursuit_app";

        public readonly static AppUser User = new AppUser();
        public static ICloudLinkAdapter CloudLink;

        public readonly static MemStore MemStore = new MemStore();
        public readonly static DeviceStore DeviceStore = new DeviceStore();

        public static IDeviceAdapter Device { get; private set; } // items we want direct access to on the Device object will get a wrapper accessor here
        private static IUIManager UIManager;
        public static SessionState State { get; private set; }
        public static CloudLinkState CloudLinkState { get; private set; }
        /// <summary>
        /// LoggedIn and Unknown both reach the default branch, where UnsyncedChanges chooses
        /// between "Sync Pending" and "Online".
        /// </summary>
        public static string CloudLinkStateText
		{
            get
            {
                switch (CloudLinkState)
                {
                    case CloudLinkState.LoggedOut: return "Offline";
                    case CloudLinkState.AccountError: return "Account Error";
                    case CloudLinkState.NetworkError: return "Network Error";
                    case CloudLinkState.SyncInProgress: return "Synchronizing";
                    default: return UnsyncedChanges ? "Sync Pending" : "Online";
                }
            }
		}
        /// <summary>
        /// LastSyncTimeUtc holds the time a successful sync started, so a save made while a sync
        /// runs still counts. Example: sync starts 10:00:00, a save lands at 10:00:05 and the sync
        /// ends at 10:00:10; 10:00:00 &lt; 10:00:05, so the result is true.
        /// </summary>
        public static bool UnsyncedChanges { get { return (LastSyncTimeUtc < MemStore.LastSavedTimeUtc); } }

        public static FeatureMode FeatureMode;
        public static DateTime SessionDate { get; private set; }
        /// <summary>
        /// Starts at default(DateTime), which is DateTime.MinValue, so the first active timer tick
        /// always flushes.
        /// </summary>
        public static DateTime LastAutoFlushTimeUtc { get; private set; }

        public static DateTime LastSyncTimeUtc { get; private set; }
        public static DateTime LastSyncLocalTime { get { return LastSyncTimeUtc.ToLocalTime(); } }

        /// <summary>
        /// Must be called before SetupAccount or any event is raised, since those use Device,
        /// UIManager and CloudLink.
        /// </summary>
        public static void Initialize(DateTime initialSessionDate, IDeviceAdapter deviceAdapter, IUIManager uiManager, ICloudLinkAdapter cloudLinkAdapter)
        {
            Device = deviceAdapter;
            UIManager = uiManager;
            MCalendar.Initialize(initialSessionDate);

            CloudLink = cloudLinkAdapter;
        }

        public static void SetFeatureMode(FeatureMode featureMode)
        {
            FeatureMode = featureMode;
        }

        public static void SetState(SessionState newSessionState)
        {
            State = newSessionState;
        }

        /// <summary>
        /// Opens and loads the data file, reports setup complete, then starts a sync that is not
        /// awaited. A SQLite CannotOpen error, or a message containing DataFileSettingsEmpty,
        /// clears the stored file name and cloud credentials and raises AccountSetupRequired. Any
        /// other exception is rethrown.
        /// </summary>
        public static void SetupAccount() // core setup that requires no user intervention - no screens to launch
        {
            try
            {
                Device.OpenDataFile();

                LoadDataFile();
                RaiseEvent(SessionEvent.AccountSetupComplete);
                StartCloudSyncInBackground();
            }
            catch (Exception ex)
            {
                if (ex.GetType() == typeof(SQLite.SQLiteException) && ex.Message.Contains("CannotOpen") || ex.Message.Contains("DataFileSettingsEmpty"))
                {
                    Logger.Info(ex.Message);
                    Device.ClearDataFileNameSetting();
                    CloudLink.ClearAccountCredentials();
                    RaiseEvent(SessionEvent.AccountSetupRequired);
                }
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Unlike SetupAccount, this raises AccountSetupComplete before the data file is loaded.
        /// </summary>
        public static void AccountSetupCompleted(UserAccountSetupType userAccountSetupType)
        {
            User.UserAccountSetupType = userAccountSetupType;

            RaiseEvent(SessionEvent.AccountSetupComplete);
            LoadDataFile();
            StartCloudSyncInBackground();
        }

        /// <summary>
        /// State is Loading while DeviceStore.LoadData runs, so timer ticks and CloudSyncAsync
        /// return early. It only becomes Active after FinishedLoadingData has let MemStore process
        /// the loaded nodes.
        /// </summary>
        public static void LoadDataFile()
        {
            DeviceStore.OpenAndUpgrade();
            SetState(SessionState.Loading);
            DeviceStore.LoadData();

            RaiseEvent(SessionEvent.FinishedLoadingData);
            SetState(SessionState.Active);
        }

        /// <summary>
        /// A tick that arrives while an earlier tick is still awaiting a sync returns at once. The
        /// finally block clears this flag even if the sync throws.
        /// </summary>
        private static bool IgnoreSessionTimerEvent = false;
        public static async Task OnTaskSchedulerTimerAsync()
        {
            if (IgnoreSessionTimerEvent || State != SessionState.Active)
                return;

            IgnoreSessionTimerEvent = true;
            try
            {
                MCalendar.OnTimeChanged();

                // Example: with the last flush at 12:00:00, a tick at 12:00:29 skips it and a tick
                // at 12:00:30 flushes. If the clock moves back to 11:59:00, now is earlier than
                // the last flush, so it flushes and resets the baseline.
                if (LastAutoFlushTimeUtc.AddSeconds(30) <= DateTime.UtcNow || DateTime.UtcNow < LastAutoFlushTimeUtc) // Last flush at least 30 seconds ago, or clock set back.
                    AutoFlush();

                // Unknown syncs on the next tick, LoggedIn every 30 s and NetworkError every 900
                // s. Any state syncs when the clock is earlier than LastSyncTimeUtc, though
                // CloudSyncAsync still returns early for LoggedOut, AccountError and
                // SyncInProgress.
                if (CloudLinkState == CloudLinkState.Unknown || (CloudLinkState == CloudLinkState.LoggedIn && LastSyncTimeUtc.AddSeconds(30) <= DateTime.UtcNow) ||
                    (CloudLinkState == CloudLinkState.NetworkError && LastSyncTimeUtc.AddSeconds(900) <= DateTime.UtcNow) ||
                    DateTime.UtcNow < LastSyncTimeUtc) // last sync was at least 30 sec ago, or 15 min ago after a network error, or clock set back
                {
                    await CloudSyncAsync();
                }
            }
            finally
            {
                IgnoreSessionTimerEvent = false;
            }
        }

        /// <summary>
        /// RaiseEvent has no core handler for AutoFlush, so the flush happens in the UI manager.
        /// The timestamp is set only after that call returns.
        /// </summary>
        public static void AutoFlush()
        {
            RaiseEvent(SessionEvent.AutoFlush);
            LastAutoFlushTimeUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Only FinishedLoadingData and CurrentDateChanged get a MemStore handler. That handler
        /// runs before the UI manager is told, so the UI sees MemStore's updated state.
        /// </summary>
        internal static void RaiseEvent(SessionEvent sessionEvent)
        {
            switch (sessionEvent)
            {
                case SessionEvent.FinishedLoadingData: MemStore.OnFinishedLoadingNodes(); break;
                case SessionEvent.CurrentDateChanged: MemStore.OnCurrentDateChange(); break;
                case SessionEvent.WobsChanged: break;
                case SessionEvent.AssortmentsChanged: break;
                case SessionEvent.AutoFlush: break;
                case SessionEvent.CloudLinkStatusChanged: break;
                case SessionEvent.AlertsChanged: break;
            }

            UIManager.OnSessionEvent(sessionEvent);
        }

        /// <summary>
        /// Raises CloudLinkStatusChanged only on a real change, so setting the same state again is
        /// silent.
        /// </summary>
        public static void SetCloudLinkState(CloudLinkState newState)
        {
            if (CloudLinkState != newState)
            {
                CloudLinkState = newState;
                RaiseEvent(SessionEvent.CloudLinkStatusChanged);
            }
        }

        /// <summary>
        /// If RegisterClientAsync throws, the state is left unchanged.
        /// </summary>
        public static async Task SetUpCloudLinkAsync()
        {
            await CloudLink.RegisterClientAsync();
            SetCloudLinkState(CloudLinkState.LoggedIn);
        }

        /// <summary>
        /// Turns the login result into a cloud-link state. Exceptions from the login call,
        /// including the one thrown for an unexpected AuthResult, are logged and end in
        /// NetworkError.
        /// </summary>
        public static async Task RestoreCloudLinkAsync()
        {
            try
            {
                Logger.Trace("Attempting to log in to cloud account...");
                var logInAuthResult = await CloudLink.BackgroundLogInAccountAsync();
                switch (logInAuthResult)
                {
                    case AuthResult.AuthenticationSuccessful:
                        SetCloudLinkState(CloudLinkState.LoggedIn);
                        Logger.Trace("Logged in to cloud account");
                        break;
                    case AuthResult.LogInErrorEmailAddressNotSet:
                    case AuthResult.LogInErrorPasswordNotSet:
                    case AuthResult.AuthenticationErrorUserNotFound:
                        SetCloudLinkState(CloudLinkState.LoggedOut);
                        Logger.Trace("Cloud account credentials missing");
                        break;
                    case AuthResult.AuthenticationErrorIncorrectUsernameOrPassword:
                        SetCloudLinkState(CloudLinkState.AccountError);
                        Logger.Info("Password not valid");
                        break;
                    default:
                        throw new Exception("Unexpected AuthResult value returned by BackgroundLogIn(): " + logInAuthResult.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while logging in to cloud account." + Environment.NewLine + ex.ToString());
                SetCloudLinkState(CloudLinkState.NetworkError);
            }
        }

        /// <summary>
        /// The returned Task is discarded, so the caller goes on before the sync finishes.
        /// </summary>
        public static void StartCloudSyncInBackground()
        {
            CloudSyncAsync(); // Don't wait for the async function to complete.
        }

        public static async Task CloudSyncAsync()
        {
            // The SyncInProgress check keeps a second sync from starting while one is running.
            // LoggedOut and AccountError return without trying to log in.
            if (State != SessionState.Active || CloudLinkState == CloudLinkState.LoggedOut || CloudLinkState == CloudLinkState.SyncInProgress || CloudLinkState == CloudLinkState.AccountError) { return; }

            // && binds tighter than ||, so this logs in again when the state is Unknown, or when
            // it is NetworkError with no IdentityID. NetworkError with an IdentityID goes straight
            // to the sync loop.
            if (CloudLinkState == CloudLinkState.NetworkError && CloudLink.IdentityID == null
                || CloudLinkState == CloudLinkState.Unknown)
            {
                await RestoreCloudLinkAsync();
                if (CloudLinkState != CloudLinkState.LoggedIn)
                    return;
                await CloudLink.RegisterClientAsync();
            }

            bool tryAgain = false;
            do
            {
                try
                {
                    Logger.Trace("Starting synchronize...");
                    // Taken before the sync, so changes saved during the sync stay newer than
                    // LastSyncTimeUtc and are reported as unsynced.
                    DateTime currentSyncStartTimeUtc = DateTime.UtcNow;

                    SetCloudLinkState(CloudLinkState.SyncInProgress);
                    await CloudLink.SynchronizeAsync();

                    LastSyncTimeUtc = currentSyncStartTimeUtc;
                    SetCloudLinkState(CloudLinkState.LoggedIn);
                    Logger.Trace("Finished synchronization.");

                    // When the sync leaves no Wobs, the device store is seeded and reloaded, and
                    // the loop runs again to sync the seeded data.
                    if (MemStore.Wobs.Count == 0)
                    {
                        DeviceStore.SeedNewDataStore();
                        DeviceStore.LoadData();
                        tryAgain = true;
                    }
                    else
                        tryAgain = false;
                }
                catch (Exception ex)
                {
                    // Checks the inner exception's message if there is one, otherwise the
                    // exception's own. After an expired token it logs in again and retries only if
                    // the login reached LoggedIn.
                    if ((ex.InnerException ?? ex).Message.StartsWith("Invalid login token. Token expired:", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Logger.Info("Cloud link token expired." + Environment.NewLine + ex.ToString());
                        await RestoreCloudLinkAsync();
                        tryAgain = CloudLinkState == CloudLinkState.LoggedIn;
                    }
                    else
                    {
                        Logger.Error("Error while synchronizing data to cloud account." + Environment.NewLine + ex.ToString());
                        SetCloudLinkState(CloudLinkState.NetworkError);
                        tryAgain = false;
                    }
                }
                finally
                {
                    // Runs after every pass, whether the sync succeeded, failed or will retry.
                    MemStore.ProcessPostChangesOrCloudSyncUpdates();
                }
            } while (tryAgain);
        }
    }

    public class AppUser
    {
        public UserAccountSetupType UserAccountSetupType;
    }
}
