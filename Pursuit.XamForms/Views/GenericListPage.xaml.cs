/*
 * Shows one assortment as a list, chosen by type and key. OpenAssortment only records them; the
 * assortment is loaded and attached in OnAppearing and detached in OnDisappearing, so it is
 * reattached on every appearance. Choosing a pursuit opens its details full screen, and choosing a
 * card opens a card pop-up.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericListPage : ContentPage
    {
        private Core.AssortmentType Type;
        private string Key;

        public GenericListPage()
        {
            InitializeComponent();
            ListView.OnItemSelected = AssortmentView_ItemSelected;
        }

        internal void OpenAssortment(Core.AssortmentType assortmentType, string assortmentKey = null, string assortmentChildId = null)
        {
            Type = assortmentType;
            Key = assortmentKey;
        }

        internal void CloseAssortment()
        {
            // Read before detaching so the same assortment can then be unloaded from MemStore.
            var assortment = ListView.Assortment;
            ListView.DetachAssortment();
            Core.AppCore.MemStore.UnloadAssortment(assortment);
        }

        internal void RefreshView()
        {
            UpdateView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var assortment = Core.AppCore.MemStore.LoadAssortment(Type, Key, false);
            ListView.AttachAssortment(assortment);
            UpdateView();
            // Marks this list as the visible one for the UI manager.
            App.UIManager.VisibleListView = ListView;

            // rember for oppertunities to return to this page.
            App.UIManager.LastAssortmentKeyWob = ListView.Assortment.KeyWob;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ListView.DetachAssortment();
        }

        private void AssortmentView_ItemSelected(Core.AssortmentItem selectedWobItem)
        {
            // Item types other than Pursuit and Card do nothing.
            switch (selectedWobItem.WobType) {
                case Core.WobType.Pursuit:
                    var pursuitDetailsPage = new Pages.PursuitDetails();
                    pursuitDetailsPage.OpenWob(selectedWobItem.Wob);
                    pursuitDetailsPage.ShowViewInFullScreenPage();
                    break;

                case Core.WobType.Card:
                    App.UIManager.ShowCardPopup(selectedWobItem.Wob);
                    break;
            }
        }

        private void NewCardButton_Clicked(object sender, EventArgs e)
        {
            // The new card is offered with this list's key object.
            App.UIManager.ShowNewCardPopup(Core.WobType.Card, ListView.Assortment.KeyWob);
        }

        private void UpdateView()
        {
            ListView.RefreshView();
            // For example, symbol "★" and title "Goals" give the page title "★ Goals".
            Title = ListView.Assortment.Symbol + " " + ListView.Assortment.Title;
        }
    }
}
