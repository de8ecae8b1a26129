/*
 * Hosts the app's tab pages and lets other code refresh the account tab's title from the core's
 * current cloud link state text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppTabNav : TabbedPage
    {
        public AppTabNav ()
        {
            InitializeComponent ();
        }

        // Update the sync status text on the account tab
        internal void NotifySyncStatus()
        {
            AccountTab.Title = AppCore.CloudLinkStateText;
        }
    }
}
