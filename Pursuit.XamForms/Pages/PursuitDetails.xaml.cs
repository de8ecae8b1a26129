/*
 * Edits a pursuit work object through a title entry, a status picker, a target-dates switch with
 * start and end pickers, and a canvas editor. Each UI handler writes its change into Wob, calls
 * FlushView to flush the canvas and save while retaining the ghost, then calls UpdateView.
 * UpdateView rewrites the controls from Wob with IgnoreUIEvents set, so the control events it
 * causes are skipped. A title edit is only flagged while typing and is applied on unfocus or
 * completion, or by PrepareViewForClosure. CloseView does not apply a pending title, so
 * PrepareViewForClosure must run before it for a typed title to be kept.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Pursuit.Core;
using Pursuit.XamForms.Views;

namespace Pursuit.XamForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PursuitDetails : ContentView, IFullScreenView
    {
        /// <summary>
        /// Set by typing and cleared when the title is applied or rewritten by UpdateView.
        /// </summary>
        bool IsTitleEntryTextChanged;

        /// <summary>
        /// True only while UpdateView is setting controls.
        /// </summary>
        bool IgnoreUIEvents;

        public FullScreenPage ParentPage { get; private set; }

        public FullScreenPageEventHandler BeforeViewClose { get; set; }
        public FullScreenPageEventHandler AfterViewClosed { get; set; }

        public WorkObject Wob { get; private set; }

        public PursuitDetails()
        {
            InitializeComponent();

            StatusPicker.ItemsSource = WobTypes.GetStatusStringValues(WobType.Pursuit);
            // Canvas edits reach the same flush-and-refresh path as the other controls.
            CanvasEditor.OnCompleted = CanvasEditor_Completed;
        }

        public void StartNewWob()
        {
            Wob = new WorkObject(WobType.Pursuit);

            OpenWob(Wob);
        }

        public void OpenWob(WorkObject wob)
        {
            Wob = wob;

            // The canvas is loaded before UpdateView reads the rest of Wob.
            CanvasEditor.LoadCanvas(Wob);

            UpdateView();
        }

        public void ShowViewInFullScreenPage()
        {
            ParentPage = new FullScreenPage();

            ParentPage.Open(this);
        }

        public void PrepareViewForClosure()
        {
            ApplyTitleEntry();

            FlushView();
        }

        public void CloseView()
        {
            // This save discards the ghost, unlike FlushView's save, and Wob is null afterwards
            // until the next OpenWob.
            Wob.SaveChangesDiscardingGhost();

            CanvasEditor.ReleaseCanvas();

            Wob = null;
        }

        internal void ActivateTitleEntry()
        {
            TitleEntry.Focus();
        }

        // UI event handlers
        void TitleEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            IsTitleEntryTextChanged = true;
        }

        void TitleEntry_Completed(object sender, EventArgs e)
        {
            // Completing the entry is handled as leaving it.
            TitleEntry_Unfocused(sender, e);
        }

        void TitleEntry_Unfocused(object sender, EventArgs e)
        {
            // Without a typed change, leaving the entry neither saves nor refreshes.
            if (IgnoreUIEvents || !IsTitleEntryTextChanged)
            {
                return;
            }

            ApplyTitleEntry();

            FlushView();

            UpdateView();
        }

        void StatusPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IgnoreUIEvents || StatusPicker.SelectedItem == null)
            {
                return;
            }

            Wob.StatusString = StatusPicker.SelectedItem.ToString();

            FlushView();

            UpdateView();
        }

        void TargetDatesSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            // Switching on plans from today; switching off removes the whole plan period.
            if (TargetDatesSwitch.IsToggled)
            {
                Wob.SetPursuitStartDate(MCalendar.Today);
            }
            else
            {
                Wob.RemovePlanPeriod();
            }

            FlushView();

            UpdateView();
        }

        void StartDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            Wob.SetPursuitStartDate(StartDatePicker.Date);

            FlushView();

            UpdateView();
        }

        void EndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            Wob.SetPursuitEndDate(EndDatePicker.Date);

            FlushView();

            UpdateView();
        }

        void CanvasEditor_Completed()
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            FlushView();

            UpdateView();
        }

        // Helper functions
        void ApplyTitleEntry()
        {
            if (!IsTitleEntryTextChanged)
            {
                return;
            }

            Wob.SetTitle(TitleEntry.Text);

            IsTitleEntryTextChanged = false;
        }

        void FlushView()
        {
            // The canvas is flushed first so its pending edits are part of the save.
            CanvasEditor.FlushView();
            Wob.SaveChangesRetainingGhost();
        }

        void UpdateView()
        {
            IgnoreUIEvents = true;

            TitleEntry.Text = Wob.Title;
            // A title typed but not yet applied is replaced by Wob.Title, and its pending flag is
            // dropped.
            IsTitleEntryTextChanged = false;

            StatusPicker.SelectedItem = Wob.StatusString;

            if (Wob.HasPlanPeriod)
            {
                TargetDatesSwitch.IsToggled = true;

                // A missing start shows MCalendar.BeginingOfTime and a missing end shows
                // MCalendar.EndOfTime.
                StartDatePicker.Date = Wob.PlanStartDate.HasValue ? Wob.PlanStartDate.Value : MCalendar.BeginingOfTime;
                EndDatePicker.Date = Wob.PlanEndDate.HasValue ? Wob.PlanEndDate.Value : MCalendar.EndOfTime;

                StartDatePickerLayout.IsVisible = true;
                EndDatePickerLayout.IsVisible = true;
            }
            else
            {
                TargetDatesSwitch.IsToggled = false;

                StartDatePickerLayout.IsVisible = false;
                EndDatePickerLayout.IsVisible = false;
            }

            IgnoreUIEvents = false;
        }
    }
}
