/*
 * Hosts the Forms application: it builds a tab-based root page on macOS and a shell page
 * elsewhere, keeps the UIManager passed to Initialize, and starts a background cloud sync each
 * time the app sleeps or resumes.
 */
using Pursuit.Cloud;
using Pursuit.Core;
using Pursuit.XamForms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pursuit.XamForms
{
    public partial class App : Application
    {

        internal static UIManager UIManager { get; private set; }

        public App()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.macOS)
                MainPage = new AppTabNav();
            else
                MainPage = new AppShell();
        }

        public void Initialize(UIManager UIMgr)
        {
            App.UIManager = UIMgr;
        }


        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // Initialize must have run before the first sleep or resume, because UIManager is null
            // until then.
            UIManager.SynchronizeToCloud();
        }

        protected override void OnResume()
        {
            UIManager.SynchronizeToCloud();
        }
    }
}
