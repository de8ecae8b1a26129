/*
 * Shows a work object's due date and future task times as buttons. Each button opens a new
 * WobDateTimePicker as a pop-up in the holder given by SetPopUpHolder, with removed and done
 * callbacks chosen by what is being edited. Every callback ends in ClosePicker, which closes the
 * pop-up, forgets the picker and EditedTaskTime, and rebuilds the buttons from Wob. AttachWob and
 * SetPopUpHolder must both have run before any button is clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
    /// <summary>
    /// Shows the card's plan (due date, task times); each opens WobDateTimePicker in the pop-up holder.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WobPlanEditor : ContentView
    {
        private WorkObject Wob;
        private FullScreenPage PopUpHolder;
        private WobDateTimePicker DateTimePicker;
        /// <summary>
        /// Null while a new task time is being added; otherwise it is the existing item being
        /// edited.
        /// </summary>
        private WobPlanItem EditedTaskTime;

        public WobPlanEditor()
        {
            InitializeComponent();
        }

        public void AttachWob(WorkObject wob)
        {
            Wob = wob;
            UpdateView();
        }

        public void SetPopUpHolder(FullScreenPage popUpHolder)
        {
            PopUpHolder = popUpHolder;
        }

        // UI Handlers
        private void DueDateButton_Clicked(object sender, EventArgs e)
        {
            OpenDateTimePicker(Wob.GetDueDateItem(), DueDatePicker_Removed, DueDatePicker_Done);
        }

        private void AddTaskTimeButton_Clicked(object sender, EventArgs e)
        {
            // Null tells TaskTimePicker_Done to add a new task time instead of copying into one.
            EditedTaskTime = null;
            OpenDateTimePicker(new WobPlanItem(WorkPlanItemType.TaskTime, false), TaskTimePicker_Removed, TaskTimePicker_Done);
        }

        private void TaskTimeButton_Clicked(WobPlanItem taskTime)
        {
            EditedTaskTime = taskTime;
            OpenDateTimePicker(taskTime, TaskTimePicker_Removed, TaskTimePicker_Done);
        }

        private void DueDatePicker_Done()
        {
            Wob.SetDueDate(DateTimePicker.Value);
            ClosePicker();
        }

        private void DueDatePicker_Removed()
        {
            Wob.RemoveDueDate();
            ClosePicker();
        }

        private void TaskTimePicker_Done()
        {
            var value = DateTimePicker.Value;
            // An existing item takes the picked value in place. A new one is added only if a date
            // was picked; otherwise it is dropped.
            if (EditedTaskTime != null)
                EditedTaskTime.Copy(value);
            else if (value.TaskDate != null)
                Wob.AddTaskTime(value.TaskDate.Value, value.TaskStartMinute, value.TaskDurationMinutes);
            ClosePicker();
        }

        private void TaskTimePicker_Removed()
        {
            // When a task time that was never added is removed, the picker just closes.
            EditedTaskTime?.OnRemoved();
            ClosePicker();
        }

        private void DateTimePicker_Canceled()
        {
            ClosePicker();
        }

        // UI Functions
        private void OpenDateTimePicker(WobPlanItem value, WobDateTimePickerEventHandler removed, WobDateTimePickerEventHandler done)
        {
            // A fresh picker is made for each opening, wired to the callbacks for the item being
            // edited.
            DateTimePicker = new WobDateTimePicker(removed, DateTimePicker_Canceled, done);
            DateTimePicker.SetValue(value);
            PopUpHolder.OpenPopUp(DateTimePicker);
            // Activation comes after the picker is placed in the pop-up holder.
            DateTimePicker.Activate();
        }

        private void ClosePicker()
        {
            PopUpHolder.ClosePopUp(DateTimePicker);
            DateTimePicker = null;
            EditedTaskTime = null;
            UpdateView();
        }

        private void UpdateView()
        {
            DueDateButton.IsVisible = Wob.CanHaveDueDate();
            DueDateButton.Text = Wob.DueDate != null ? Wob.DueDateItem.DisplayValueString : WobPlanItem.StringDueDateNotSet;

            // Old buttons are cleared first. When task times are not allowed, the list stays empty
            // and the add button hidden.
            TaskTimesLayout.Children.Clear();
            AddTaskTimeButton.IsVisible = Wob.CanHaveTaskTime();
            if (!AddTaskTimeButton.IsVisible)
                return;
            foreach (var taskTime in Wob.GetFutureTaskTimes())
            {
                var taskTimeButton = new Button() { Text = taskTime.DisplayValueString };
                // Each foreach iteration captures its own taskTime, so each button opens its own
                // item.
                taskTimeButton.Clicked += (sender, e) => TaskTimeButton_Clicked(taskTime);
                TaskTimesLayout.Children.Add(taskTimeButton);
            }
        }
    }
}
