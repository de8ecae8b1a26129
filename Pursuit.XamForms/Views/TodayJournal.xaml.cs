/*
 * Shows a journal list for one day, with buttons and a date picker that move which day is shown.
 * Each navigation handler changes the list view's date or period shift, then UpdateView copies the
 * assortment's resulting start date back into the picker and label and refreshes the list.
 * UpdateView sets the picker's Date itself, so IgnoreUIEvents is raised around that work and the
 * handlers return early while it is set. OnAppearing attaches the assortment once and registers
 * the list as the visible one, and OnDisappearing flushes it.
 */
using System;
using Pursuit.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TodayJournal : ContentPage
    {
        /// <summary>
        /// Keeps AttachAssortment to the first appearance, since OnAppearing runs every time the
        /// page comes back into view.
        /// </summary>
        private bool ViewInitialized;
        /// <summary>
        /// True only while UpdateView writes to the controls, so a DateSelected raised by that
        /// write does not start another navigation.
        /// </summary>
        private bool IgnoreUIEvents;

        public TodayJournal()
        {
            InitializeComponent();
            // Item selection arrives through the list view's own delegate rather than a XAML
            // event.
            JournalListView.OnItemSelected = ListView_ItemSelected;
        }



        // ----------------------------------------------------------------------------------------
        // Internal methods
        // ----------------------------------------------------------------------------------------
        internal void RefreshView()
        {
            UpdateView();
        }


        // ----------------------------------------------------------------------------------------
        // Event handlers
        // ----------------------------------------------------------------------------------------
        private void GoToTodayButton_Clicked(object sender, EventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            ShiftPageDateByDays(0);
        }

        private void PreviousDayButton_Clicked(object sender, EventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            ShiftPageDateByDays(-1);
        }

        private void NextDayButton_Clicked(object sender, EventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            ShiftPageDateByDays(1);
        }

        private void DayDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            SetPageDate(DayDatePicker.Date);
        }

        private void DayDatePickerButton_Clicked(object sender, EventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            // Focusing the DatePicker opens its platform date dialog, and the chosen date comes
            // back through DayDatePicker_DateSelected.
            DayDatePicker.Focus();
        }

        /// <summary>
        /// This handler has no IgnoreUIEvents check and opens a popup for the selected item's Wob.
        /// </summary>
        private void ListView_ItemSelected(AssortmentItem selectedWobItem)
        {
            App.UIManager.ShowCardPopup(selectedWobItem.Wob);
        }
        private void NewCardButton_Clicked(object sender, EventArgs e)
        {
            App.UIManager.ShowNewCardPopup(WobType.Card, null);
        }

        // ----------------------------------------------------------------------------------------
        // Protected/Internal methods
        // ----------------------------------------------------------------------------------------
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!ViewInitialized)
            {
                JournalListView.AttachAssortment();
                ViewInitialized = true;
            }

            // UpdateView runs before VisibleListView is set, so the list already shows the current
            // date when the UI manager gets it.
            UpdateView();
            App.UIManager.VisibleListView = JournalListView;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            JournalListView.FlushView();
        }


        // ----------------------------------------------------------------------------------------
        // Private methods
        // ----------------------------------------------------------------------------------------
        private void SetPageDate( DateTime date )
        {
            JournalListView.SetViewDate(date);
            UpdateView();
        }

        private void ShiftPageDateByDays( int daysToAdd )
        {
            JournalListView.SetPeriodShift(daysToAdd);
            UpdateView();
        }

        private void UpdateView()
        {
            IgnoreUIEvents = true;

            DayDatePicker.Date = JournalListView.Assortment.UserPeriodStartDate;
            DayDateLabel.Text = JournalListView.Assortment.UserPeriodStartDate.ToStringUserFriendly();

            // The Today button is disabled while the shown start date already equals
            // MCalendar.Today, and it becomes enabled after moving to another day.
            GoToTodayButton.IsEnabled = JournalListView.Assortment.UserPeriodStartDate != MCalendar.Today;

            JournalListView.RefreshView();

            IgnoreUIEvents = false;
        }
    }
}
