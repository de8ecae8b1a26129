/*
 * Shows an attached Assortment's items in a list, grouped by heading when the assortment uses
 * title grouping, and passes tapped items to OnItemSelected. UpdateView rebuilds the list only
 * when the assortment's ChangeVersion differs from the last version shown, then restores the
 * remembered selection through SetSelection. IgnoreUIEvents is raised while the list is rebuilt or
 * its selection is set in code, and OnItemTapped returns early during those windows. The checkbox
 * command toggles an item's done state through AppCore.MemStore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
    public partial class GenericListView : ContentView
    {
        /// <summary>
        /// True while UpdateView rebuilds the list or SetSelection sets the selection in code;
        /// UpdateView and OnItemTapped return at once while it is set.
        /// </summary>
        bool IgnoreUIEvents;
        int AssortmentLastChangeVersion;
        internal Assortment Assortment { get; private set; }
        internal bool IsAssortmentAttached { get { return this.Assortment != null; } }
        /// <summary>
        /// Needs an attached assortment, since it reads Assortment.ChangeVersion directly.
        /// </summary>
        internal bool HasAssortmentChanged { get { return AssortmentLastChangeVersion != Assortment.ChangeVersion; } }
        internal AssortmentType Type { get { return IsAssortmentAttached ? Assortment.AssortmentType : AssortmentType.None;  } }
        internal AssortmentItem SelectedWobItem;
        internal Views.ItemSelectedEventHandler OnItemSelected;
        internal bool IsDrawerAssortment;
        public ICommand OnTaskTimeCheckBoxToggle { get; private set; }

        public GenericListView()
        {
            InitializeComponent();

            listAssortment.ItemTapped += ListAssortment_ItemTapped;
            OnTaskTimeCheckBoxToggle = new Command<AssortmentItem>((AssortmentItem ni) =>
            {
                // The toggle goes through MemStore.ApplyWobItemAction instead of being called on
                // the item directly.
                AppCore.MemStore.ApplyWobItemAction(ni, (AssortmentItem wobItem) => wobItem.ToggleDone());
            });
        }

        internal void AttachAssortment(Assortment assortmentToAttach)
        {
            this.Assortment = assortmentToAttach;
            if (Assortment.Items == null)
                Assortment.Open();
            // Reset so the next UpdateView rebuilds, unless the assortment's own ChangeVersion is
            // also 0.
            AssortmentLastChangeVersion = 0;
            UpdateView();
        }

        internal void DetachAssortment()
        {
            if (!IsAssortmentAttached)
                return;
            // The assortment is closed before it is dropped; UpdateView then clears the list
            // because nothing is attached.
            Assortment.Close();
            Assortment = null;
            UpdateView();
        }

        /// <summary>
        /// A null item keeps the previously remembered selection; with doOnItemTapped the listener
        /// is notified as if the user had tapped.
        /// </summary>
        internal void SelectWob(AssortmentItem item, bool doOnItemTapped)
        {
            if (item != null)
                SelectedWobItem = item;
            SetSelection();
            if (doOnItemTapped)
                OnItemTapped();
        }

        internal void RefreshView()
        {
            UpdateView();
        }

        void ListAssortment_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            OnItemTapped();
        }

        void OnItemTapped()
        {
            if (OnItemSelected == null || IgnoreUIEvents) return;
            // The item comes from the list's current selection, not from the tap event's
            // arguments.
            SelectedWobItem = (AssortmentItem)listAssortment.SelectedItem;
            if (SelectedWobItem == null) return;
            OnItemSelected?.Invoke(SelectedWobItem);
            return;
        }

        void UpdateView()
        {
            if (IgnoreUIEvents) return;

            if (!IsAssortmentAttached)
            {
                listAssortment.ItemsSource = null;
                return;
            }

            // When the shown version is current, the rebuild is skipped and so is SetSelection.
            if (Assortment.ChangeVersion == AssortmentLastChangeVersion) return;

            IgnoreUIEvents = true;

            listAssortment.ItemsSource = null;

            if (Assortment.HasTitleGrouping)
            {
                List<AssortmentGroup> grList = new List<AssortmentGroup>();
                foreach (AssortmentItem item in Assortment.Items)
                {
                    // Groups follow the order of each heading's first item: headings A, B, A give
                    // group A with two items, then B with one.
                    AssortmentGroup group = grList.Find(g => g.Heading == item.GroupHeading);
                    if (group == null)
                    {
                        group = new AssortmentGroup() { Heading = item.GroupHeading };
                        grList.Add(group);
                    }
                    group.Add(item);
                }
                listAssortment.IsGroupingEnabled = true;
                listAssortment.ItemsSource = grList;
            }
            else
            {
                listAssortment.IsGroupingEnabled = false;
                listAssortment.ItemsSource = Assortment.Items;
            }
            
            // Recorded and the flag lowered before SetSelection, which raises and lowers the flag
            // itself.
            AssortmentLastChangeVersion = Assortment.ChangeVersion;
            IgnoreUIEvents = false;
            SetSelection();
        }

        internal void SelectWobOnTop()
        {
            // Assumes an assortment is attached; an empty list selects nothing.
            if (Assortment.Items.Count > 0)
                SelectWob(Assortment.Items[0], true);
        }

        internal void SetSelection()
        {
            if (!IsAssortmentAttached || SelectedWobItem == null)
                return;

            IgnoreUIEvents = true;

            AssortmentItem equivalentItem;
            // The same instance is tried first, then an item found from its Wob, then one
            // equivalent to the old item; if none is in the list, the remembered selection is
            // dropped.
            if (Assortment.Items.Contains(SelectedWobItem))
                listAssortment.SelectedItem = SelectedWobItem;
            else if (Assortment.Items.Contains(equivalentItem = Assortment.FindEquivalentItem(SelectedWobItem.Wob)))
                listAssortment.SelectedItem = equivalentItem;
            else if (Assortment.Items.Contains(equivalentItem = Assortment.FindEquivalentItem(SelectedWobItem)))
                listAssortment.SelectedItem = equivalentItem;
            else
                SelectedWobItem = null;

            IgnoreUIEvents = false;
        }
    }
}
