/*
 * Lets the user edit one ambition-type WorkObject: its title, an optional plan period with start
 * and fulfil dates, its status, its container and its canvas. OpenWob loads the object into the
 * canvas editor and fills the controls through UpdateView. The event handlers write the user's
 * edits back into Wob and usually call FlushView, which saves while retaining the ghost.
 * UpdateView raises IgnoreUIEvents while it sets controls from code, so the handlers those changes
 * fire return without touching Wob. Closing expects PrepareViewForClosure and then CloseView,
 * which saves discarding the ghost, releases the canvas and clears Wob.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmbitionView : ContentView, IFullScreenView
    {
        /// <summary>
        /// Non-null only while the container pop-up is open; it is created on each button click and
        /// cleared when a selection or cancel closes the pop-up.
        /// </summary>
        WobContainerPicker ContainerPicker;

        /// <summary>
        /// Set by typing and cleared on commit, so the title is written to Wob on unfocus or
        /// closure rather than on every keystroke.
        /// </summary>
        bool IsTitleEntryTextChanged;

        /// <summary>
        /// True only inside UpdateView, so that setting IsToggled, Date or SelectedItem from code
        /// does not re-enter the handlers and modify Wob.
        /// </summary>
        bool IgnoreUIEvents;

        public FullScreenPage ParentPage { get; private set; }

        public FullScreenPageEventHandler BeforeViewClose { get; set; }
        public FullScreenPageEventHandler AfterViewClosed { get; set; }

        public WorkObject Wob { get; private set; }

        public AmbitionView()
        {
            InitializeComponent();

            // UpdateView later selects an item by assigning Wob.StatusString, so the status is
            // expected to be one of these strings.
            StatusPicker.ItemsSource = WobTypes.GetStatusStringValues(WobType.Ambition);
            CanvasEditor.OnCompleted = CanvasEditor_Completed;
        }

        public void StartNewWob()
        {
            Wob = new WorkObject(WobType.Ambition);

            OpenWob(Wob);
        }

        public void OpenWob(WorkObject wob)
        {
            Wob = wob;

            // The canvas is loaded before UpdateView, so the editor holds this object's content by
            // the time the controls are filled.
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
            // This commits a title the entry still holds if it never lost focus. FlushView then
            // saves everything before CloseView runs.
            if (IsTitleEntryTextChanged)
                Wob.SetTitle(TitleEntry.Text);
            IsTitleEntryTextChanged = false;
            FlushView();
        }

        public void CloseView()
        {
            Wob.SaveChangesDiscardingGhost();

            CanvasEditor.ReleaseCanvas();

            // After this, Wob is null, so OpenWob or StartNewWob must run before any handler can
            // use the view again.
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

        void TitleEntry_Unfocused(object sender, EventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            if (IsTitleEntryTextChanged == false)
            {
                return;
            }

            Wob.SetTitle(TitleEntry.Text);

            IsTitleEntryTextChanged = false;

            FlushView();

            UpdateView();
        }

        void TargetDatesSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            if (TargetDatesSwitch.IsToggled)
            {
                // A period is created only if none exists. Its default runs from today to the last
                // day of next year, so toggling on in year N ends it on the last day of N+1.
                if (!Wob.HasPlanPeriod)
                {
                    var planPeriod = new WobPlanItem(WorkPlanItemType.PlanPeriod, true);
                    planPeriod.SetPlanStartDate(MCalendar.Today);
                    planPeriod.SetPlanEndDate(MCalendar.LastDayOfThisYear.AddYears(1));

                    Wob.SetPlanPeriod(planPeriod);
                }
            }
            else
            {
                if (Wob.HasPlanPeriod)
                {
                    Wob.RemovePlanPeriod();
                }
            }

            // This shows or hides the date pickers and loads their dates from the period.
            UpdateView();
        }

        void StartDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            // The plan item changes at once, but saving is left to FlushView in the matching
            // Unfocused handler.
            Wob.PlanPeriodItem.SetPlanStartDate(StartDatePicker.Date);
        }

        void StartDatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            FlushView();
        }

        void FulfillDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            Wob.PlanPeriodItem.SetPlanEndDate(FulfillDatePicker.Date);
        }

        void FulfillDatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            FlushView();
        }

        void StatusPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }
        }

        void StatusPicker_Unfocused(object sender, FocusEventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            // The status is committed only when the picker loses focus. The chosen string is
            // stored as is.
            Wob.StatusString = StatusPicker.SelectedItem.ToString();

            FlushView();

            UpdateView();
        }

        void ContainerPickerButton_Clicked(object sender, EventArgs e)
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            ContainerPicker = new WobContainerPicker()
            {
                SeekingWobType = Wob.Type,
                OnSelectionChanged = ContainerPicker_SelectionChanged,
                OnCanceled = ContainerPicker_Canceled
            };

            ParentPage.OpenPopUp(ContainerPicker);

            // The initial selection is set after the pop-up has opened, using the current
            // container cast to WorkObject.
            ContainerPicker.SetInitialSelection((WorkObject)Wob.Container);
            ContainerPicker.SetFocusOnSearchEntry();
        }

        void ContainerPicker_SelectionChanged()
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            // A move happens only when the choice differs from the current container. Picking the
            // same one just closes the pop-up.
            if (Wob.Container != ContainerPicker.SelectedWob )
            {
                Wob.MoveToContainer(ContainerPicker.SelectedWob);
            }

            ParentPage.ClosePopUp(ContainerPicker);

            ContainerPicker = null;

            UpdateView();
        }

        void ContainerPicker_Canceled()
        {
            if (IgnoreUIEvents)
            {
                return;
            }

            ParentPage.ClosePopUp(ContainerPicker);
            ContainerPicker = null;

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
        void FlushView()
        {
            // Canvas content is pushed into Wob first, so the save that follows includes it.
            CanvasEditor.FlushView();
            Wob.SaveChangesRetainingGhost();
        }

        void UpdateView()
        {
            IgnoreUIEvents = true;

            TitleEntry.Text = Wob.Title;
            IsTitleEntryTextChanged = false;

            if (Wob.HasPlanPeriod)
            {
                TargetDatesSwitch.IsToggled = true;

                // A missing start date is shown as MCalendar.BeginingOfTime and a missing end date
                // as MCalendar.EndOfTime. Neither is written back unless the user picks a date.
                StartDatePicker.Date = Wob.PlanPeriodItem.PlanStartDate.HasValue ? Wob.PlanPeriodItem.PlanStartDate.Value : MCalendar.BeginingOfTime;
                FulfillDatePicker.Date = Wob.PlanPeriodItem.PlanEndDate.HasValue ? Wob.PlanPeriodItem.PlanEndDate.Value : MCalendar.EndOfTime;

                StartDatePickerLayout.IsVisible = true;
                FulfillDatePickerLayout.IsVisible = true;
            }
            else
            {
                TargetDatesSwitch.IsToggled = false;

                StartDatePickerLayout.IsVisible = false;
                FulfillDatePickerLayout.IsVisible = false;
            }

            StatusPicker.SelectedItem = Wob.StatusString;

            // When there is no container, the button shows a prompt instead of a title.
            ContainerPickerButton.Text = 
                Wob.Container != null 
                ? Wob.Container.Title
                : "Select areas and desires";

            IgnoreUIEvents = false;
        }
    }
}
