/*
 * Connects an account screen's buttons to an AccountSettings view model: each click handler awaits
 * the matching view model task, and the view model calls back through OnUpdateView so the message
 * text colour follows its MessageTone.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pursuit.Core.ViewModel;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountView : ContentView
    {
        public AccountView()
        {
            // Runs before the callback is assigned, so the elements built from the markup exist by
            // the time the view model can call back.
            InitializeComponent();
            ViewModel.OnUpdateView = OnUpdateView;
        }

        public AccountSettings ViewModel { get { return viewModel;  } }

        #region Event handlers

        /// <summary>
        /// Handlers are async void because event signatures need void; each awaits one view model
        /// command and adds no logic of its own.
        /// </summary>
        private async void ResendConfirmationCodeCommand_Clicked(object sender, EventArgs e)
        {
           await viewModel.ResendConfirmationCodeCommand();
        }

        private async void CreateConfirmNewAccountCommand_Clicked(object sender, EventArgs e)
        {
            await viewModel.CreateConfirmNewAccountCommand();
        }

        private async void CancelNewAccountCommand_Clicked(object sender, EventArgs e)
        {
            await viewModel.CancelNewAccountCommand();
        }

        private async void LogInOutCommand_Clicked(object sender, EventArgs e)
        {
            await viewModel.LogInOutCommand();
        }

        private async void StartWithoutAccountCommand_Clicked(object sender, EventArgs e)
        {
            await viewModel.StartWithoutAccountCommand();
        }

        private async void SelectDataFileCommand_Clicked(object sender, EventArgs e)
        {
            await viewModel.SelectDataFileCommand();
        }

        private async void CloseCommand_Clicked(object sender, EventArgs e)
        {
            await viewModel.CloseCommand();
        }

        #endregion

        private void OnUpdateView()
        {
            // Error gives red, Success gives green, and any other tone falls back to black.
            MessageValue.TextColor = (ViewModel.MessageTone == MessageTone.Error) ? Color.Red : 
                                     (ViewModel.MessageTone == MessageTone.Success) ? Color.Green :
                                     Color.Black;
        }

        private async void SynchronizeCommand_Clicked(object sender, EventArgs e)
        {
            await viewModel.SynchronizeCommand();
        }
    }
}
