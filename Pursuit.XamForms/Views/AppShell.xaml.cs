/*
 * Keeps the shell flyout's account and sync buttons in step with the cloud link state. RefreshView
 * and NotifySyncStatus both rewrite the button labels, and the click handlers either open account
 * settings or start a background sync.
 */
using Pursuit.Core;
using Pursuit.Cloud;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Pursuit.XamForms.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell {
        
        public AppShell () {
            InitializeComponent ();
        }

        internal void RefreshView () {
            UpdateView ();
        }

        internal void NotifySyncStatus () {
            AccountSettingsButton.Text = AppCore.CloudLink.AccountStateText;
            // Hides the sync button while no account exists yet.
            SyncActionButton.IsVisible = AppCore.CloudLink.AccountState != AccountState.CreateAccount;
            SyncActionButton.Text = AppCore.CloudLinkStateText;
        }

        void AccountSettingsButton_Clicked (Object sender, EventArgs e) {
            Current.FlyoutIsPresented = false;
            // The navigation task is not awaited, so the handler returns before navigation
            // finishes.
            Current.GoToAsync ("//settings/account");
        }

        void SyncActionButton_Clicked (Object sender, EventArgs e) {
            AppCore.StartCloudSyncInBackground ();
        }

        void UpdateView () {
            NotifySyncStatus ();
        }
    }
}
