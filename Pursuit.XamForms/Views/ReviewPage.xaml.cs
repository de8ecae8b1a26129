/*
 * Shows one week of journal entries as a grid of goal headings, target rows and day cells. On
 * appearing, the page loads a journal assortment from the memory store, sets its period length and
 * user date to the current week, loads items if there are none, and renders. The picker, previous,
 * next and this-week handlers move the period start, call ApplyDate and re-render. UpdateView
 * rebuilds only when Assortment.ChangeVersion differs from the last rendered version. It sets
 * IgnoreUIEvents while it writes the picker date, so the DateSelected event that this may raise is
 * ignored.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReviewPage : ContentPage
	{
        Assortment Assortment;
        /// <summary>
        /// Holds the ChangeVersion that was last rendered, which UpdateView compares against to
        /// skip redundant rebuilds.
        /// </summary>
        int AssortmentLastChangeVersion;
        /// <summary>
        /// Is true only while UpdateView writes to controls, so that the handlers ignore the events
        /// those writes raise.
        /// </summary>
        bool IgnoreUIEvents;

        /// <summary>
        /// Only SetPeriodLength uses this field. Week navigation adds a literal 7, and the label
        /// adds a literal 6.
        /// </summary>
        int periodLength = 7;                           // days
        DateTime BeginingOfWeekDate;
        DateTime ViewPeriodStartDate;

        public ReviewPage()
		{
			InitializeComponent();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Stops the picker from offering dates after the last day of this weekend.
            WeekPicker.MaximumDate = MCalendar.LastDayOfThisWeekend;
            BeginingOfWeekDate = MCalendar.BeginingOfWeek(MCalendar.Today);
            ViewPeriodStartDate = BeginingOfWeekDate;

            Assortment = AppCore.MemStore.LoadAssortment(AssortmentType.Journal, "ReviewPageView", true);
            Assortment.SetPeriodLength(periodLength);
            Assortment.SetUserDate(ViewPeriodStartDate);
            ShowBusyIndicator();
            // A null Items list means the stored assortment has not been loaded yet, so a fresh
            // load is done before the first render.
            if (Assortment.Items == null)
            {
                Assortment.LoadFresh();
            }
            // Resetting to 0 forces UpdateView to rebuild unless the assortment's ChangeVersion is
            // also 0.
            AssortmentLastChangeVersion = 0;
            UpdateView();
            HideBusyIndicator();
        }

        void WeekPickerButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Focusing the picker opens its date dialog, so the button acts as the picker's
            // trigger.
            WeekPicker.Focus();
        }

        void WeekPicker_DateSelected(System.Object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            if (IgnoreUIEvents) return;

            // Snaps any picked day to the start of its week, so a Wednesday pick shows the week
            // containing that Wednesday.
            ViewPeriodStartDate = MCalendar.BeginingOfWeek(WeekPicker.Date);
            ShowBusyIndicator();
            Assortment.ApplyDate(ViewPeriodStartDate);
            UpdateView();
            HideBusyIndicator();
        }

        void PreviousWeekButton_Clicked(System.Object sender, System.EventArgs e)
        {
            if (IgnoreUIEvents) return;

            // Steps back exactly one week from the current period start. The result stays on a
            // week boundary because the start is always a week start.
            ViewPeriodStartDate = ViewPeriodStartDate.AddDays(-7);
            ShowBusyIndicator();
            Assortment.ApplyDate(ViewPeriodStartDate);
            UpdateView();
            HideBusyIndicator();
        }

        void NextWeekButton_Clicked(System.Object sender, System.EventArgs e)
        {
            if (IgnoreUIEvents) return;

            ViewPeriodStartDate = ViewPeriodStartDate.AddDays(7);
            ShowBusyIndicator();
            Assortment.ApplyDate(ViewPeriodStartDate);
            UpdateView();
            HideBusyIndicator();
        }

        void GoToThisWeek_Clicked(System.Object sender, System.EventArgs e)
        {
            if (IgnoreUIEvents) return;

            // Returns to the week computed in OnAppearing, not to today at click time.
            ViewPeriodStartDate = BeginingOfWeekDate;
            ShowBusyIndicator();
            Assortment.ApplyDate(ViewPeriodStartDate);
            UpdateView();
            HideBusyIndicator();
        }

        void UpdateView()
        {
            #region skip if assortment has not changed
            if (Assortment.ChangeVersion == AssortmentLastChangeVersion)
            {
                return;
            }
            #endregion

            // Writing WeekPicker.Date below can raise DateSelected. Without this flag, that
            // handler would call ApplyDate and re-enter UpdateView.
            IgnoreUIEvents = true;
            #region populate basic view params
            WeekPicker.Date = ViewPeriodStartDate;
            WeekLabel.Text = $"{ViewPeriodStartDate.ToStringUserFriendly()} - {ViewPeriodStartDate.AddDays(6).ToStringUserFriendly()}";
            // The button is enabled only when another week is shown.
            GoToThisWeek.IsEnabled = ViewPeriodStartDate != BeginingOfWeekDate;
            #endregion

            #region grouping assortment items
            List<AssortmentGroup> groupItems = new List<AssortmentGroup>();
            foreach (AssortmentItem item in Assortment.Items)
            {
                // A linear search on heading means groups appear in the order of their first item,
                // and items keep their original order within each group.
                AssortmentGroup group = groupItems.Find((g) => g.Heading == item.GroupHeading);
                if (group == null)
                {
                    group = new AssortmentGroup() { Heading = item.GroupHeading };
                    groupItems.Add(group);
                }
                group.Add(item);
            }
            #endregion

            #region fonts and colors
            Color goalBackgroundColor = Color.FromHex("#b9c4db");
            double goalTitleFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            Color targetBackgroundColor = Color.White;
            double targetGridFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            #endregion

            #region populate grid
            // Both children and row definitions are cleared so the rebuild starts from an empty
            // grid.
            ReviewGrid.Children.Clear();
            ReviewGrid.RowDefinitions.Clear();

            int gridRowNo = 0;
            ReviewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Column 0 is the goal or target title, column 1 is the plan end date, and columns 2
            // to 8 are the days Sunday to Saturday.
            ReviewGrid.Children.Add(new Label() { Text = "Goal" }, 0, gridRowNo);
            ReviewGrid.Children.Add(new Label() { Text = "Target" }, 1, gridRowNo);
            ReviewGrid.Children.Add(new Label() { Text = "Su" }, 2, gridRowNo);
            ReviewGrid.Children.Add(new Label() { Text = "Mo" }, 3, gridRowNo);
            ReviewGrid.Children.Add(new Label() { Text = "Tu" }, 4, gridRowNo);
            ReviewGrid.Children.Add(new Label() { Text = "We" }, 5, gridRowNo);
            ReviewGrid.Children.Add(new Label() { Text = "Th" }, 6, gridRowNo);
            ReviewGrid.Children.Add(new Label() { Text = "Fr" }, 7, gridRowNo);
            ReviewGrid.Children.Add(new Label() { Text = "Sa" }, 8, gridRowNo);

            foreach(var group in groupItems)
            {
                gridRowNo++;
                ReviewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Label goalLabel = new Label() { Text = group.Heading, FontSize = goalTitleFontSize, BackgroundColor = goalBackgroundColor };
                // Spans columns 0 to 9 (end exclusive) on one row, so the heading fills the full
                // width.
                ReviewGrid.Children.Add(goalLabel, 0, 9, gridRowNo, gridRowNo + 1);

                WorkObject lastWob = null;
                foreach (AssortmentItem assortmentItem in group.Items)
                {
                    // A new target row starts whenever the work object differs from the previous
                    // item's. Items for one work object must be adjacent, or that object gets more
                    // than one row.
                    if (lastWob != assortmentItem.Wob)
                    {
                        lastWob = assortmentItem.Wob;
                        gridRowNo++;
                        ReviewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        Label targetTitleLabel = new Label() { Text = assortmentItem.Wob.Title, FontSize = targetGridFontSize, BackgroundColor = targetBackgroundColor };
                        ReviewGrid.Children.Add(targetTitleLabel, 0, gridRowNo);

                        // Shows the plan end date only when the work object has a plan period.
                        // Otherwise the cell is empty.
                        Label targetPlanDateLabel = new Label()
                        {
                            Text = assortmentItem.Wob.HasPlanPeriod ? assortmentItem.Wob.PlanPeriodItem.PlanEndDate.Value.ToStringUserFriendlyShort() : "",
                            FontSize = targetGridFontSize,
                            BackgroundColor = targetBackgroundColor,
                            HorizontalTextAlignment = TextAlignment.Center,
                        };
                        ReviewGrid.Children.Add(targetPlanDateLabel, 1, gridRowNo);
                    }
                    // The day column is offset past the two title columns. For example, GridColumn
                    // 0 lands in column 2 ("Su"), and GridColumn 6 lands in column 8 ("Sa").
                    ReviewGrid.Children.Add(new Label()
                    {
                        Text = assortmentItem.JournalEntryEffectiveness,
                        FontSize = targetGridFontSize,
                        BackgroundColor = targetBackgroundColor,
                        HorizontalTextAlignment = TextAlignment.Center
                    }, 2 + assortmentItem.GridColumn, gridRowNo);
                }
            }
            #endregion

            // Records the rendered version so the next UpdateView returns early until the
            // assortment changes.
            AssortmentLastChangeVersion = Assortment.ChangeVersion;
            IgnoreUIEvents = false;
        }

        private void ShowBusyIndicator()
        {
            // Each load or re-render in OnAppearing and the navigation handlers is bracketed by
            // ShowBusyIndicator and HideBusyIndicator.
            BusyActivityIndicator.IsRunning = true;
        }
        private void HideBusyIndicator()
        {
            BusyActivityIndicator.IsRunning = false;
        }
    }
}
