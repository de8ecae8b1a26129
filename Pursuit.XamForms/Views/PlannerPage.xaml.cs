namespace Pursuit.XamForms.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using Pursuit.Core;

    public partial class PlannerPage : ContentPage
    {
        // Has the view gone through its initial load sequence?
        bool ViewInitialized = false;

        public PlannerPage()
        {
            InitializeComponent();

            // Selecting a row opens that item's wob in the card popup rather than navigating to
            // another page.
            ListView.OnItemSelected = ListView_ItemSelected;
        }

        // Force redisplay from scratch
        internal void RefreshView()
        {
            // This redraws through the list view, so it also picks up changes made outside this
            // page.
            UpdateView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The to-do assortment is attached once per page instance. Later appearances reuse it
            // and only refresh the view.
            if (!ViewInitialized)
            {
                Assortment assortment = AppCore.MemStore.LoadAssortment(AssortmentType.ToDoList, null, false);
                ListView.AttachAssortment(assortment);
                ViewInitialized = true;
            }

            // update whenever OnAppearing, since a sync just might have snuck in while in the background
            UpdateView();

            // keep the app informed, so it knows where new WOB will be created
            App.UIManager.VisibleListView = ListView;
        }

        void ListView_ItemSelected(AssortmentItem selectedWobItem)
        {
            App.UIManager.ShowCardPopup(selectedWobItem.Wob);
        }

        private void NewCardButton_Clicked(object sender, EventArgs e)
        {
            App.UIManager.ShowNewCardPopup(WobType.Card, /*parent=*/null);
        }

        // Update all visible elements
        void UpdateView()
        {
            ListView.RefreshView();
        }
    }
}
