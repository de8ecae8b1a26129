/*
 * Settings page that hosts the account view outside onboarding mode and refreshes it each time the
 * page appears.
 */
#region

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsAccount : ContentPage
    {
        public SettingsAccount()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates AccountView from the XAML.
            AccountView.ViewModel.UserOnboardingMode = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AccountView.ViewModel.RefreshView();
        }
    }
}
