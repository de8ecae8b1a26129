/*
 * A Xamarin.Forms view that edits its own copy of a WobPlanItem: its date and, for task times, its
 * start time and duration. It reports Remove, Cancel and Done through delegates passed to the
 * constructor. Callers build it, call SetValue, then Activate; until Activate runs, IgnoreUIEvents
 * turns every control event into a no-op. Each control handler goes through OnEvent, which raises
 * the flag, changes Value for the event and item type, calls UpdateView to push Value back into
 * the controls, then lowers the flag, so control changes made by UpdateView never re-enter
 * OnEvent.
 */
using Plugin.Settings;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PD = System.Diagnostics.Debug;

using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WobDateTimePicker : ContentView
    {
        /// <summary>
        /// Starts true so that events raised by InitializeComponent and by the first UpdateView are
        /// dropped.
        /// </summary>
        bool IgnoreUIEvents = true;

        /// <summary>
        /// A new WobPlanItem built by SetValue; all edits go to this instance rather than to the
        /// item passed in.
        /// </summary>
        public WobPlanItem Value { get; private set; }

        public WobDateTimePickerEventHandler OnDone { get; set; }
        public WobDateTimePickerEventHandler OnRemoved { get; set; }
        public WobDateTimePickerEventHandler OnCanceled { get; set; }
        public WobDateTimePicker(WobDateTimePickerEventHandler removeEventHandler,
                                 WobDateTimePickerEventHandler cancelEventHandler,
                                 WobDateTimePickerEventHandler doneEventHandler)
        {
            IgnoreUIEvents = true;
            InitializeComponent();
            OnDone = doneEventHandler;
            OnRemoved = removeEventHandler;
            OnCanceled = cancelEventHandler;
            InitializeView();
        }
 
        /// <summary>
        /// Must run before Activate, since UpdateView and OnEvent read Value without a null check.
        /// </summary>
        public void SetValue( WobPlanItem initialValue ) 
        {
            Value = new WobPlanItem(initialValue.Type, false);
            Value.Copy( initialValue );
        }

        /// <summary>
        /// Fills the controls from Value before events are enabled, so the pickers' initial values
        /// are not written back into Value.
        /// </summary>
        public void Activate()
        {
            UpdateView();
            IgnoreUIEvents = false;
        }

        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        { 
            OnEvent(EventType.DateChanged);
        }

        private void SetTimeButton_Clicked(object sender, EventArgs e)
        {
            OnEvent(EventType.SetTimeClicked); 
        }

        private void TimePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnEvent(EventType.TimeChanged);
        }

        private void DurationPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnEvent(EventType.DurationChanged);
        }

        private void UnsetTimeButton_Clicked(object sender, EventArgs e)
        {
            OnEvent(EventType.UnsetTimeClicked);
        }

        private void Remove_Clicked(object sender, EventArgs e)
        {
            OnEvent(EventType.RemoveClicked);
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            OnEvent(EventType.CancelClicked);
        }

        private void Done_Clicked(object sender, EventArgs e)
        {
            OnEvent(EventType.DoneClicked);
        }

        enum EventType
        { 
            DateChanged = 0,
            SetTimeClicked,
            TimeChanged,
            DurationChanged,
            UnsetTimeClicked,
            RemoveClicked,
            DoneClicked,
            CancelClicked
        }

        /// <summary>
        /// While IgnoreUIEvents is true, this returns at once. That covers calls before Activate
        /// and events raised by the control updates inside this method.
        /// </summary>
        private void OnEvent(EventType eventType)
        {
            if( IgnoreUIEvents )
            { return; }

            IgnoreUIEvents = true;

            switch (eventType)
            {
                case EventType.DateChanged:
                    // A JournalEntry ignores date changes; only DueDate and TaskTime store the
                    // picked date.
                    switch(Value.Type)
                    {
                        case WorkPlanItemType.JournalEntry:
                            break;
                        case WorkPlanItemType.DueDate:
                            Value.SetDueDate( DatePicker.Date );
                            break;
                        case WorkPlanItemType.TaskTime:
                            Value.SetTaskDate( DatePicker.Date );
                            break;
                    }
                    break;
                case EventType.SetTimeClicked:
                    // Any non-zero duration makes UpdateView hide SetTimeButton and show the time
                    // and duration pickers.
                    Value.SetTaskStartClockTime( MCalendar.NowTimeHHMM );
                    Value.SetTaskDuration( 15 );
                    break;
                case EventType.TimeChanged:
                    // Converts the picker time to minutes since midnight, e.g. 09:30 gives 9*60+30
                    // = 570; the comparison skips the setter when nothing changed, since
                    // PropertyChanged fires for any picker property.
                    Int32 newTaskStart = TimePicker.Time.Hours * 60 + TimePicker.Time.Minutes;
                    if( Value.TaskStartMinute != newTaskStart )
                    {
                        Value.SetTaskStartMinute( newTaskStart );
                    }
                    break;
                case EventType.DurationChanged:
                    // The selected item is a string from TaskDurationMinutesPicklist, which
                    // InitializeView set as the picker's source.
                    Value.TaskDurationMinutesPickListValue = (String)DurationPicker.SelectedItem;
                    break;
                case EventType.UnsetTimeClicked:
                    // Zero duration is the state UpdateView treats as no time set, so the
                    // SetTimeButton reappears.
                    Value.SetTaskStartClockTime(0);
                    Value.SetTaskDuration(0);
                    break;
                case EventType.RemoveClicked:
                    // The delegates run with IgnoreUIEvents still true, and UpdateView runs after
                    // they return.
                    if( OnRemoved != null )
                    {
                        OnRemoved();
                    }
                    break;
                case EventType.DoneClicked:
                    if( OnDone != null )
                    {
                        OnDone();
                    }
                    break;
                case EventType.CancelClicked:
                    if( OnCanceled != null )
                    {
                        OnCanceled();
                    }
                    break;
            }
            UpdateView();
            IgnoreUIEvents = false;
        }

        internal void InitializeView() 
        { 
            // Must be set before UpdateView looks up the duration in DurationPicker.Items.
            DurationPicker.ItemsSource = WobPlanItem.TaskDurationMinutesPicklist;
        }

        internal void UpdateView()
        {
            // A JournalEntry only gets the label; its other controls are left as they are.
            CurrentValueLabel.Text = Value.DisplayValueString;
            switch(Value.Type)
            {
                case WorkPlanItemType.JournalEntry:
                    return;
                case WorkPlanItemType.DueDate:
                    TimeAndDurationSettingsPanel.IsVisible = false;
                    if( Value.DueDate == null )
                    {
                        // Showing tomorrow does not change Value, because the DateSelected event
                        // this raises is ignored; Remove is hidden while no date is set.
                        DatePicker.Date = MCalendar.Tomorrow; 
                        Remove.IsVisible = false;
                    }
                    else
                    {
                        // Assigning only when different avoids raising a picker event for an
                        // unchanged value.
                        if( DatePicker.Date != (DateTime)Value.DueDate )
                        {
                            DatePicker.Date = (DateTime)Value.DueDate; 
                        }
                        Remove.IsVisible = true;
                        // Remove stays visible but is disabled while the item is done.
                        Remove.IsEnabled = Value.IsDone == false;
                    }
                    break;
                case WorkPlanItemType.TaskTime:
                    TimeAndDurationSettingsPanel.IsVisible = true;
                    if( Value.TaskDate == null )
                    {
                        DatePicker.Date = MCalendar.Tomorrow; 
                        Remove.IsVisible = false;
                    }
                    else
                    {
                        if( DatePicker.Date != (DateTime)Value.TaskDate )
                        {
                            DatePicker.Date = (DateTime)Value.TaskDate; 
                        }
                        Remove.IsVisible = true;
                        Remove.IsEnabled = Value.IsDone == false;
                    }

                    // A zero duration means no time is set, so only the button that starts one is
                    // offered.
                    if( Value.TaskDurationMinutes == 0 )
                    {
                        SetTimeButton.IsVisible = true;
                        TimeAndDurationPickersPanel.IsVisible = false;
                    }
                    else
                    {
                        SetTimeButton.IsVisible = false;
                        TimeAndDurationPickersPanel.IsVisible = true;

                        if( TimePicker.Time != Value.TaskStartTime )
                        {
                            TimePicker.Time = Value.TaskStartTime;
                        }
                        // IndexOf gives -1 when the value is not in the list, and assigning -1
                        // leaves the picker with no selection.
                        var newSelectedIndex = DurationPicker.Items.IndexOf(Value.TaskDurationMinutesPickListValue);
                        if ( DurationPicker.SelectedIndex != newSelectedIndex )
                        {
                            DurationPicker.SelectedIndex = newSelectedIndex;
                        }    
                        
                        UnsetTimeButton.IsVisible = true;
                    }
                    break;
            }
        }
    }
}
