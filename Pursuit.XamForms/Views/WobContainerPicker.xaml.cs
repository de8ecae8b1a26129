/*
 * A Xamarin.Forms view for picking a container work object from a list that a search box filters.
 * UpdateView builds and opens an Assortment for SeekingWobType, fills the list and preselects
 * SelectedWob; SetInitialSelection sets that selection and then calls UpdateView. Each UI handler
 * funnels into OnEvent, which updates SelectedWob and then invokes the OnSelectionChanged or
 * OnCanceled callback. Text filtering relies on UpdateView having already created
 * ContainerAssortment.
 */
using System;
using Pursuit.Core;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WobContainerPicker : ContentView
    {
        public WobType SeekingWobType { get; set; }
        public WorkObject SelectedWob { get; private set; } = null;

        public ContainerPickerEventHandler OnSelectionChanged { get; set; }
        public ContainerPickerEventHandler OnCanceled { get; set; }



        /// <summary>
        /// Set while OnEvent or UpdateView change the list, so the TextChanged or ItemSelected
        /// events those changes raise are dropped rather than handled again.
        /// </summary>
        private bool IgnoreUIEvents = false;
        private enum EventType
        {
            EnterSearchEntry,
            TextChanged,
            ItemSelected,
            CancelClicked
        }
        private Assortment ContainerAssortment ;
        /// <summary>
        /// The assortment's ChangeVersion when ItemsSource was last assigned after filtering, so
        /// the list is rebound only when filtering actually changed the items.
        /// </summary>
        private int ContainerAssortmentLastChangeVersion ;


        public WobContainerPicker()
        {
            InitializeComponent();
        }

        public void SetInitialSelection(WorkObject initiallySelectedNode)
        {
            SelectedWob = initiallySelectedNode;
            UpdateView();
        }
        public void SetFocusOnSearchEntry()
        {
            SearchEntry.Focus(); ;
        }
        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnEvent(EventType.TextChanged);
        }
        private void ContainersList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            OnEvent(EventType.ItemSelected);
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            OnEvent(EventType.CancelClicked);
        }
        private void OnEvent(EventType eventType)
        {
            if (!IgnoreUIEvents)
            {
                IgnoreUIEvents = true;
                bool fireOnSelectionChangedEvent = false;
                bool fireOnCanceledEvent = false;

                switch (eventType)
                {
                    case EventType.TextChanged:
                        ContainerAssortment.ApplyFilter(SearchEntry.Text);
                        //  Will not trigger anything .. IgnoreUIEvents flag is set
                        if(ContainerAssortment.ChangeVersion!= ContainerAssortmentLastChangeVersion)
                        {
                            ContainersList.ItemsSource = ContainerAssortment.Items;
                            ContainerAssortmentLastChangeVersion = ContainerAssortment.ChangeVersion;
                        }

                        // When the filter leaves exactly one match, that item is selected and
                        // reported as a selection without a tap, e.g. typing until one container
                        // remains.
                        if (ContainerAssortment.Items.Count==1 )
                        {
                            ContainersList.SelectedItem = ContainerAssortment.Items[0];
                            SelectedWob = ContainerAssortment.Items[0].Wob;
                            fireOnSelectionChangedEvent = true;
                        }
                        break;
                    case EventType.ItemSelected:
                        SelectedWob = ((AssortmentItem)ContainersList.SelectedItem).Wob;
                        fireOnSelectionChangedEvent = true;
                        break;
                    case EventType.CancelClicked:
                        fireOnCanceledEvent = true;
                        break;
                    default:
                        break;
                }
                // Callbacks run while IgnoreUIEvents is still true, so list changes made inside a
                // callback do not re-enter OnEvent.
                if (fireOnSelectionChangedEvent && OnSelectionChanged != null)
                    OnSelectionChanged();
                if (fireOnCanceledEvent && OnCanceled != null)
                    OnCanceled();

                IgnoreUIEvents = false;
            }


        }

        internal void UpdateView()
        {
            IgnoreUIEvents = true;
            // A fresh assortment is built on every call, passing the seeking type's integer value
            // as a string.
            ContainerAssortment = new Assortment(AssortmentType.ContainerSelector, ((int)SeekingWobType).ToString(), false);
            ContainerAssortment.Open();
            ContainersList.ItemsSource = ContainerAssortment.Items;
            // If no item's Wob matches SelectedWob, Find yields no item and the list shows nothing
            // selected.
            ContainersList.SelectedItem = ContainerAssortment.Items.Find(n => n.Wob == SelectedWob);
            // Centers the preselected item without animation.
            ContainersList.ScrollTo(ContainersList.SelectedItem, ScrollToPosition.Center, false);
            IgnoreUIEvents = false;
        }
    }
}
