namespace Pursuit.XamForms.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Internals;

    using Pursuit.Core;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationModule : TabbedPage
    {
        public NavigationModule()
        {
            InitializeComponent();
        }

        internal void NotifySyncStatus()
        {
            CloudAccount.Title = AppCore.CloudLinkState == CloudLinkState.NotLoggedIn ? "Cloud: Not Connected" :
                AppCore.CloudLinkState == CloudLinkState.Error_Account ? "Cloud: Account Error" :
                AppCore.CloudLinkState == CloudLinkState.Error_Network ? "Cloud: Network Error" :
                AppCore.CloudLinkState == CloudLinkState.Synchronizing ? "Cloud: Synchronizing" :
                AppCore.UnsyncedChanges ? "Cloud: Sync Pending" :
                "Cloud: Logged In";
        }
    }
}
