/*
 * Shows the data file path and the stored log each time the page appears, with toolbar actions to
 * copy the shown text or erase the log.
 */
#region

using Pursuit.Core;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Pursuit.XamForms.Views
{
    public partial class SettingsDiagnostics : ContentPage
    {
        public SettingsDiagnostics()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            string log = Logger.GetLog();
            // The path and a separator head the text, replacing whatever the previous appearance
            // showed.
            LogText.Text = AppCore.Device.DataFilePath + Environment.NewLine + "---" + Environment.NewLine;
            LogText.Text += log;
            if (string.IsNullOrEmpty(log))
            {
                LogText.Text += "Log is empty";
            }
        }

        private async void CopyLogToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Copies the displayed text, path header included, not just the log.
            await Clipboard.SetTextAsync(LogText.Text);
            AppCore.Device.FlashMessageLong("Log contents copied to clipboard.");
        }

        private void EraseLogToolbarItem_Clicked(object sender, EventArgs e)
        {
            Logger.ClearLog();
            LogText.Text = null;
        }
    }
}
