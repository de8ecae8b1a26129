/*
 * Hosts one IFullScreenView modally, with pop-ups added to the same ViewHolder. Both close buttons
 * run Close, which drives the view's closing hooks in a fixed order around the modal pop.
 */
using System;
using Xamarin.Forms;

namespace Pursuit.XamForms.Views
{
    public partial class FullScreenPage : ContentPage
    {
        IFullScreenView View;

        public FullScreenPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Show view in full screen page.
        /// </summary>
        public void Open(IFullScreenView view)
        {
            // hack around missing safe area for iOS
            if (Device.RuntimePlatform == Device.iOS) {
                CloseAreaButton.HeightRequest = 50;
            } else {
                CloseAreaButton.HeightRequest = 10;
            }

            View = view;
            // The cast requires each view passed in to be a ContentView.
            ViewHolder.Children.Add((ContentView)view);
            App.UIManager.MainPage.Navigation.PushModalAsync(this, true);
        }

        public void Close()
        {
            // PrepareViewForClosure runs first so pending edits are saved before CloseView;
            // AfterViewClosed fires after the pop is started, which is not awaited.
            View.PrepareViewForClosure();
            View.BeforeViewClose?.Invoke();
            View.CloseView();
            App.UIManager.MainPage.Navigation.PopModalAsync(true);
            View.AfterViewClosed?.Invoke();
        }

        public void OpenPopUp(ContentView popUpView)
        {
            ViewHolder.Children.Add(popUpView);
        }

        public void ClosePopUp(ContentView popUpView)
        {
            ViewHolder.Children.Remove(popUpView);
        }

        private void CloseAreaButton_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        private void CloseBarButton_Clicked(object sender, EventArgs e)
        {
            Close();
        }
    }
}
