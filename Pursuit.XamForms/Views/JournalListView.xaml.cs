/*
 * Displays one day of journal entries as a list and lets the user cycle each entry's effectiveness
 * rating. AttachAssortment must run first: it loads the journal Assortment from AppCore.MemStore,
 * sets it to today with a one-day period, and opens it if no items are loaded yet. UpdateView
 * rebuilds the list only when Assortment.ChangeVersion differs from the version recorded at the
 * last rebuild, grouping items by heading and coloring them by rating. Taps go out through
 * OnItemSelected, while the effectiveness command advances the rating, saves the item's Wob and
 * asks for a rebuild.
 */
namespace Pursuit.XamForms.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using Pursuit.Core;

    public partial class JournalListView : ContentView
    {
        public Assortment Assortment { get; private set; }

        // flag used for loop avoidance
        bool IgnoreUIEvents;

        /// <summary>
        /// ChangeVersion seen at the last completed rebuild; UpdateView skips all work while the
        /// Assortment's current version still equals it.
        /// </summary>
        int AssortmentLastChangeVersion;

        public ICommand OnJournalEffectivenessClicked { get; private set; }
        internal Views.ItemSelectedEventHandler OnItemSelected;

        public JournalListView()
        {
            InitializeComponent();
            // Taps are dropped when OnItemSelected is null, and the tapped object is cast to
            // AssortmentItem, so every list item must be of that type.
            ListView.ItemTapped += (sender, e) => OnItemSelected?.Invoke((AssortmentItem)e.Item);

            // The command parameter arrives typed as AssortmentItem and is passed straight to the
            // rating cycle below.
            OnJournalEffectivenessClicked = new Xamarin.Forms.Command<AssortmentItem>((item) =>
            {
                JournalEntryEffectivenessButton_Clicked(item);
            });
        }

        internal void AttachAssortment()
        {
            // The loaded Assortment is kept and reused by every other member, each of which
            // dereferences it, so none of them may run before this method.
            Assortment = AppCore.MemStore.LoadAssortment(AssortmentType.Journal, "JournalListView", true);
            Assortment.SetUserDate(MCalendar.Today);
            Assortment.SetPeriodLength(1);

            if (Assortment.Items == null)
            {
                // Fetch the items from the database the first time we open the Assortment
                Assortment.Open();
            }

            // momentarily turn off loop avoidance
            AssortmentLastChangeVersion = 0;
            // With the recorded version reset to 0, the rebuild goes ahead unless ChangeVersion is
            // itself 0.
            UpdateView();

            return;
        }

        internal void SetViewDate(DateTime viewDate)
        {
            Assortment.ApplyDate(viewDate);
        }

        internal void SetPeriodShift(int daysToAdd)
        {
            Assortment.ApplyPeriodShift(daysToAdd);
        }

        internal void FlushView()
        {
            Assortment.SaveBatchChanges();
        }

        internal void RefreshView()
        {
            UpdateView();
        }

        void JournalEntryEffectivenessButton_Clicked(AssortmentItem journalAssortmentItem)
        {
            // An item without a journal entry carries the NullJournalEntry plan item, which is
            // read as NoEntry without asking the Wob.
            JournalItemEffectiveness curEffectiveness = journalAssortmentItem.WobPlanItem == WobPlanItem.NullJournalEntry ? JournalItemEffectiveness.NoEntry :
                 journalAssortmentItem.Wob.GetJournalEntry(journalAssortmentItem.WobPlanItem);

            JournalItemEffectiveness newEffectiveness;
            // Ratings cycle NoEntry to Satisfied to Proud to Retrogressed and back to NoEntry; for
            // example, a Proud entry tapped twice ends at NoEntry. Any other value starts over at
            // Satisfied.
            switch (curEffectiveness)
            {
                case JournalItemEffectiveness.NoEntry:
                    newEffectiveness = JournalItemEffectiveness.Satisfied;
                    break;
                case JournalItemEffectiveness.Satisfied:
                    newEffectiveness = JournalItemEffectiveness.Proud;
                    break;
                case JournalItemEffectiveness.Proud:
                    newEffectiveness = JournalItemEffectiveness.Retrogressed;
                    break;
                case JournalItemEffectiveness.Retrogressed:
                    newEffectiveness = JournalItemEffectiveness.NoEntry;
                    break;
                default:
                    newEffectiveness = JournalItemEffectiveness.Satisfied;
                    break;
            }

            // Without an existing entry, a new one is created on the Assortment's current user
            // period start date.
            if (journalAssortmentItem.WobPlanItem == WobPlanItem.NullJournalEntry)
            {
                // The New Entry case
                journalAssortmentItem.Wob.SetJournalEntry(Assortment.UserPeriodStartDate, newEffectiveness);
            }
            else
            {
                journalAssortmentItem.Wob.SetJournalEntry(journalAssortmentItem.WobPlanItem, newEffectiveness);
            }
            // Changes are saved before UpdateView, which redraws only if the Assortment's
            // ChangeVersion has moved by then.
            journalAssortmentItem.Wob.SaveChanges(true);

            UpdateView();

            return;
        }

        // Update all visible elements
        void UpdateView()
        {
            // A flag is used to turn-off loop avoidance (disabling of UI responses to value updates
            if (IgnoreUIEvents)
            {
                return;
            }

            // Regenerating the list on each Assortment ChangeVersion change ensures good correspondence with user action 
            int curAssortmentChangeVersion = Assortment.ChangeVersion;
            if (curAssortmentChangeVersion == AssortmentLastChangeVersion)
            {
                // no view refresh needed
                return;
            }
            // Raised for the rebuild, so any UpdateView call made while the list is being
            // repopulated returns at once.
            IgnoreUIEvents = true;

            ColorTypeConverter colorConverter = new ColorTypeConverter();
            Color whiteColor = (Color)colorConverter.ConvertFromInvariantString("White");
            Color lightGreenColor = (Color)colorConverter.ConvertFromInvariantString("LightGreen");
            Color darkGreenColor = (Color)colorConverter.ConvertFromInvariantString("DarkGreen");
            Color redColor = (Color)colorConverter.ConvertFromInvariantString("Red");

            // Clearing ItemsSource first detaches the old groups before the new ones are built.
            ListView.ItemsSource = null;
            if (Assortment.HasTitleGrouping)
            {
                // Grouping by WOB
                List<AssortmentGroup> groups = new List<AssortmentGroup>();
                foreach (AssortmentItem item in Assortment.Items)
                {
                    // Groups are matched by heading with a linear search, so they keep the order
                    // in which each heading first appears in Items.
                    AssortmentGroup grp = groups.Find(g => g.Heading == item.GroupHeading);
                    if (grp == null)
                    {
                        grp = new AssortmentGroup()
                        {
                            Heading = item.GroupHeading
                        };
                        groups.Add(grp);
                    }
                    grp.Add(item);

                    // Set effectivess color
                    var curEffectiveness = item.Wob.GetJournalEntry(item.WobPlanItem);
                    switch (curEffectiveness)
                    {
                        case JournalItemEffectiveness.NoEntry:
                            item.JournalEntryEffectivenessColor = whiteColor;
                            break;
                        case JournalItemEffectiveness.Satisfied:
                            item.JournalEntryEffectivenessColor = lightGreenColor;
                            break;
                        case JournalItemEffectiveness.Proud:
                            item.JournalEntryEffectivenessColor = darkGreenColor;
                            break;
                        case JournalItemEffectiveness.Retrogressed:
                            item.JournalEntryEffectivenessColor = redColor;
                            break;
                    }
                }

                ListView.IsGroupingEnabled = true;
                ListView.ItemsSource = groups;
            }
            else
            {
                // No grouping
                ListView.ItemsSource = Assortment.Items;
            }

            AssortmentLastChangeVersion = Assortment.ChangeVersion;

            IgnoreUIEvents = false;
        }
    }
}
