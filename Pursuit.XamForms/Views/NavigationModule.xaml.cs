/*
 * Tabbed page whose only logic beyond loading its XAML relabels the CloudAccount tab from
 * AppCore's cloud link state.
 */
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
            // The tests run in order, so LoggedOut, the two errors and SyncInProgress outrank
            // pending changes; "Sync Pending" appears only when none of those holds and
            // UnsyncedChanges is true.
            CloudAccount.Title = AppCore.CloudLinkState == CloudLinkState.LoggedOut ? "Cloud: Not Connected" :
                AppCore.CloudLinkState == CloudLinkState.AccountError ? "Cloud: Account Error" :
                AppCore.CloudLinkState == CloudLinkState.NetworkError ? "Cloud: Network Error" :
                AppCore.CloudLinkState == CloudLinkState.SyncInProgress ? "Cloud: Synchronizing" :
                AppCore.UnsyncedChanges ? "Cloud: Sync Pending" :
                "Cloud: Logged In";
        }
    }
}
