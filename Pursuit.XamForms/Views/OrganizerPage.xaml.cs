/*
 * Content page that loads its XAML layout on construction and defines the Contexts, Tags and
 * People click handlers.
 */
namespace Pursuit.XamForms.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class OrganizerPage : ContentPage
    {
        public OrganizerPage()
        {
            InitializeComponent();
        }

        void Contexts_Clicked(object sender, EventArgs e)
        {

        }

        void Tags_Clicked(object sender, EventArgs e)
        {

        }

        void People_Clicked(object sender, EventArgs e)
        {

        }
    }
}
