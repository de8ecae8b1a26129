/*
 * Settings page for preferences whose code only loads its XAML-defined content.
 */
#region

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Pursuit.XamForms.Views
{
    public partial class SettingsPreferences : ContentPage
    {
        public SettingsPreferences()
        {
            InitializeComponent();
        }
    }
}
