/*
 * Shows the compass drawer's cards in a list, opens full-screen card views for creating Area,
 * Desire and Ambition cards, and opens a tapped card in the view that matches its type. The
 * assortment behind the list is loaded and configured only on the first appearance, guarded by
 * ViewInitialized. Every appearance refreshes the list and registers it with App.UIManager, and
 * every disappearance saves the assortment's batched changes. The create handlers build a flash
 * message just before the card view closes and show it once the view has closed.
 */
using System;
using Pursuit.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompassPage : ContentPage
    {
        /// <summary>
        /// Set once the assortment is attached in OnAppearing, so later appearances only refresh
        /// the list instead of loading and attaching a new assortment.
        /// </summary>
        private bool ViewInitialized = false;

        private enum EventType
        {
            IncludeActiveToggled,
            IncludeFutureToggled,
            IncludeArchivedToggled
        }

        public CompassPage()
        {
            InitializeComponent();

            // Item taps are routed through this callback rather than through a Xamarin event, and
            // it receives the tapped AssortmentItem directly.
            ListView.OnItemSelected = OnListViewItemSelected;
        }

        internal void RefreshView()
        {
            UpdateView();
        }

        private void IncludeActive_Toggled(object sender, ToggledEventArgs e)
        {
            OnEvent(EventType.IncludeActiveToggled);
        }

        private void IncludeFuture_Toggled(object sender, ToggledEventArgs e)
        {
            OnEvent(EventType.IncludeFutureToggled);
        }

        private void IncludeArchived_Toggled(object sender, ToggledEventArgs e)
        {
            OnEvent(EventType.IncludeArchivedToggled);
        }


        private void NewArea_Clicked(object sender, System.EventArgs e)
        {
            AreaView view = new AreaView();

            string flashMessage = null;

            // A wob still in the Ghost state when the view closes was never made into a real card,
            // so the message says no card was created; otherwise the message names the new card's
            // title.
            view.BeforeViewClose = () =>
            {
                bool wobCreated = view.Wob.State != WobState.Ghost;
                flashMessage = wobCreated ? $"Area of desire '{view.Wob.Title}' created." : "Card wasn't created";
            };

            // If BeforeViewClose never ran, flashMessage stays null and no message is shown.
            view.AfterViewClosed = () =>
            {
                if (flashMessage != null)
                {
                    AppCore.Device.FlashMessageLong(flashMessage);
                }
            };

            // The new wob is started before the page is shown, and the title entry is focused only
            // once the view is on screen.
            view.StartNewWob();
            view.ShowViewInFullScreenPage();
            view.ActivateTitleEntry();
        }

        private void NewDesire_Clicked(object sender, System.EventArgs e)
        {
            DesireView view = new DesireView();

            string flashMessage = null;

            view.BeforeViewClose = () =>
            {
                bool wobCreated = view.Wob.State != WobState.Ghost;
                flashMessage = wobCreated ? $"Desire '{view.Wob.Title}' created." : "Card wasn't created";
            };

            view.AfterViewClosed = () =>
            {
                if (flashMessage != null)
                {
                    AppCore.Device.FlashMessageLong(flashMessage);
                }
            };

            view.StartNewWob();
            view.ShowViewInFullScreenPage();
            view.ActivateTitleEntry();
        }

        private void NewAmbition_Clicked(object sender, System.EventArgs e)
        {
            AmbitionView view = new AmbitionView();
            view.StartNewWob();

            string flashMessage = null;

            view.BeforeViewClose = () =>
            {
                bool wobCreated = view.Wob.State != WobState.Ghost;
                flashMessage = wobCreated ? $"Ambition '{view.Wob.Title}' created." : "Card wasn't created";
            };

            view.AfterViewClosed = () =>
            {
                if (flashMessage != null)
                {
                    AppCore.Device.FlashMessageLong(flashMessage);
                }
            };

            view.ShowViewInFullScreenPage();
            view.ActivateTitleEntry();
        }

        private void NewPrinciple_Clicked(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Types other than Area, Desire and Ambition match no case, so nothing opens for them.
        /// </summary>
        private void OnListViewItemSelected(AssortmentItem selectedWobItem)
        {
            var wob = selectedWobItem.Wob;

            switch (wob.Type)
            {
                case WobType.Area:
                    AreaView areaView = new AreaView();
                    areaView.OpenWob(wob);
                    areaView.ShowViewInFullScreenPage();
                    break;
                case WobType.Desire:
                    DesireView desireView = new DesireView();
                    desireView.OpenWob(wob);
                    desireView.ShowViewInFullScreenPage();
                    break;
                case WobType.Ambition:
                    AmbitionView ambitionView = new AmbitionView();
                    ambitionView.OpenWob(wob);
                    ambitionView.ShowViewInFullScreenPage();
                    break;
            }
        }

        private void OnEvent(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.IncludeActiveToggled:
                    break;

                case EventType.IncludeFutureToggled:
                    break;

                case EventType.IncludeArchivedToggled:
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!ViewInitialized)
            {
                // The Include and GroupByQuests settings below are applied only on this first
                // load, and they must be in place before the assortment is attached to the list.
                Assortment assortment = AppCore.MemStore.LoadAssortment(AssortmentType.CompassDrawer, null, false);
                assortment.IncludeActive = true;
                assortment.IncludeDeferred = true;
                assortment.IncludeArchived = true;
                assortment.GroupByQuests = true;

                ListView.AttachAssortment(assortment);

                ViewInitialized = true;
            }

            // Runs on every appearance, including the first, so the list picks up edits made in
            // card views opened from this page.
            UpdateView();

            // The UI manager is told about this list only when it exists, and it records the
            // assortment's key wob along with the list.
            if(App.UIManager != null)
            {
                // let the UiManager know what view is on screen
                App.UIManager.VisibleListView = ListView;
                App.UIManager.LastAssortmentKeyWob = ListView.Assortment.KeyWob;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Writes out the changes the assortment batched up while the page was visible.
            ListView.Assortment.SaveBatchChanges();
        }

        /// <summary>
        /// RefreshView and OnAppearing both refresh the list through this method.
        /// </summary>
        private void UpdateView()
        {
            ListView.RefreshView();
        }
    }
}
