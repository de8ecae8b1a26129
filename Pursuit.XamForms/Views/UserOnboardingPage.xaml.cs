/*
 * Hosts the onboarding flow. The account setup view is shown first, in onboarding mode, and is
 * refreshed each time the page appears. When setup completes with one of the listed setup types,
 * the account view is swapped for the onboarding content. The Finish button closes the page as a
 * modal.
 */
using System;
using Pursuit.Core;
using Pursuit.Cloud;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Settings.Abstractions;

namespace Pursuit.XamForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserOnboardingPage : ContentPage
	{
		public UserOnboardingPage()
		{
			InitializeComponent();
            // The onboarding content stays hidden until OnUserAccountSetupCompleted swaps it in.
            OnboardingContent.IsVisible = false;
            AccountView.ViewModel.UserOnboardingMode = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AccountView.ViewModel.RefreshView();
        }

        public void OnUserAccountSetupCompleted()
        {
            // Only these five setup types trigger the swap; any other value leaves the account
            // view showing.
            if (AppCore.User.UserAccountSetupType == UserAccountSetupType.LogInExistingAccount ||
                AppCore.User.UserAccountSetupType == UserAccountSetupType.ProceedWithoutCloudAccount ||
                AppCore.User.UserAccountSetupType == UserAccountSetupType.SignUpNewAccount ||
                AppCore.User.UserAccountSetupType == UserAccountSetupType.SpecifyExistingDataFile ||
                AppCore.User.UserAccountSetupType == UserAccountSetupType.PreviouslyConfiguredAccount)
            {
                this.AccountView.IsVisible = false;
                OnboardingContent.IsVisible = true;
            }
        }

        async void Finish_Clicked(object sender, EventArgs e)
        {
            // Pops the modal stack, so the page has to have been pushed modally.
            await Navigation.PopModalAsync();
        }
    }
}
