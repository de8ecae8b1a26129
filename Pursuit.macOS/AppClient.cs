/*
 * Connects the macOS host to the shared core. It holds one cloud, one device and one UI adapter,
 * passes them to AppCore at launch, then starts a repeating timer that drives AppCore's scheduled
 * work. The app delegate calls Launch once the Forms app is loaded and Close when the app
 * terminates.
 */
using Foundation;
using System;
using System.Timers;
using Xamarin.Forms;

namespace Pursuit.macOS
{
    using Pursuit.Core;
    using Pursuit.XamForms.Helpers;

    public static class AppClient
    {
        public const string ProductName = "Pursuit.app" + "for macOS";
        public const string ProductSlug = AppCore.ProductSlug + "_macos";       // file/document identifer, no spaces
        /// <summary>
        /// Single shared adapter instances, so any state set through them is seen by AppCore.
        /// </summary>
        public readonly static CloudLinkAdapter CloudLink = new CloudLinkAdapter();
        public readonly static DeviceAdapter Device = new DeviceAdapter();
        internal readonly static XamForms.UIManager UIManager = new XamForms.UIManager();
        

        /// <summary>
        /// First startup call.
        /// </summary>
        /// <param name="xamFormsApp"></param>
        internal static void Launch(XamForms.App xamFormsApp)
        {
            try
            {
                AppCore.SetState(SessionState.Launching);

                // populate from saved settings
                AppCore.SetFeatureMode(XamForms.Helpers.Settings.FeatureMode);

                // start SESSION
                AppCore.Initialize(
                    XamForms.Helpers.Settings.LastSessionDate,
                    AppClient.Device,
                    AppClient.UIManager,
                    AppClient.CloudLink);

                // Trace level when debug logging is on, otherwise Error; the level is set only
                // after AppCore.Initialize.
                Logger.DiagnosticsLevel = XamForms.Helpers.Settings.DebugLoggingOn ? LogLevel.Trace : LogLevel.Error;

                Logger.Trace("");
                Logger.Trace("Starting application");
                xamFormsApp.Initialize(UIManager);
                // The UI manager gets the MainPage only after the Forms app's own Initialize has
                // received the manager.
                UIManager.Initialize(xamFormsApp.MainPage);
                AppCore.SetupAccount();
                StartTaskScheduler(30);
            }
            catch (Exception ex)
            {
                // Failures are written to the log file with a timestamp and then shown in an
                // alert. The exception is not rethrown, so launch stops at the failing step while
                // the app stays open.
                AppClient.Device.WriteLog(DateTime.Now.ToString() + " Error while starting application " + Environment.NewLine + ex + Environment.NewLine);
                AppClient.Device.HandleException(ex, "Error while starting application");
            }
        }

        internal static void Close()
        {
            StopTaskScheduler();
            UIManager.CloseAndSaveViewOnShutDown();
        }

        #region task scheduler 
        private static Timer Timer;

        /// <summary>
        /// Runs one scheduler pass at once without awaiting it, then repeats every intervalSeconds;
        /// for example, 30 gives an Interval of 30000 ms.
        /// </summary>
        internal static void StartTaskScheduler(int intervalSeconds)
        {
            AppCore.OnTaskSchedulerTimerAsync();

            Timer = new Timer();
            Timer.Elapsed += async (o, e) => await AppCore.OnTaskSchedulerTimerAsync();
            Timer.Interval = intervalSeconds * 1000;
            Timer.Start();
        }

        /// <summary>
        /// Does nothing if the scheduler was never started, since Timer is null then.
        /// </summary>
        internal static void StopTaskScheduler()
        {
            if (Timer != null)
            {
                Timer.Stop();
                Timer.Dispose();
            }
        }

        #endregion

    }
}
