using System;
using System.Collections.Generic;

namespace Pursuit.Core
{
    /// <summary>
    /// One placement of an item in a calendar cell. A multi-hour task gets one placement per hour
    /// row.
    /// </summary>
    public class PlanItem
    {
        /// <summary>
        /// The AssortmentItem that is being represented in the Plan.
        /// </summary>
        public AssortmentItem NodeItem { get; private set; }

        /// <summary>
        /// Specifies if this NodeItem starts or starts and ends in this Span in time. 
        /// </summary>
        public SpanType SpanType { get; private set; }

        /// <summary>
        /// We need to make sure that any prior NodeItems are visible, i.e. don't render NodeItems vertically on top of one another. 
        /// </summary>
        public Int32 StackIndex { get; private set; }

        public PlanItem(AssortmentItem nodeItem, SpanType spanType, Int32 stackIndex)
        {
            NodeItem = nodeItem;
            this.SpanType = spanType;
            StackIndex = stackIndex;
        }

    }


    public class ColumnHeader
    {
        public DateTime Date { get; private set; }

        /// <summary>
        /// Date field value with the time components stripped off.
        /// </summary>
        /// <param name="date"></param>
        public ColumnHeader(DateTime date)
        {
            // Stored date-only so ColumnIndex can match whole days.
            Date = date.Date;
        }

        // GUI

        public double UILeft { get; set; }
        public Object UILine { get; set; }
    }

    /// <summary>
    /// Items placed in one row and day cell, in the order they were added.
    /// </summary>
    public class PlanColumn
    {
        public List<PlanItem> PlannedItems { get; private set; }
        /// <summary>
        /// Set by PlanRow.Add, not by this class.
        /// </summary>
        public Int32 Slices;

        public PlanColumn()
        {
            PlannedItems = new List<PlanItem>();
        }

        /// <summary>
        /// In List rows an item's stack index equals the number of items already in the cell, so 0,
        /// 1, 2 and so on. In Hour rows it is one more than the highest index among earlier items
        /// that end after the new one starts. Example: earlier items ending at 600 (index 0) and
        /// 630 (index 1), new item starting at 600, gives index 2. The first item does not overlap
        /// because 600 is not greater than 600.
        /// </summary>
        public void Add(AssortmentItem nodeItem, SpanType spanType, RowType rowType)
        {
            Int32 newStackIndex = -1;
            if (rowType == RowType.List) // Due Date & Anytime
            {
                // Becomes Count after the +1 below.
                newStackIndex = PlannedItems.Count - 1; // 1st item will have 0 as new StackIndex
            }
            else
            {
                if (PlannedItems.Count > 0)
                {
                    // Stacking: get the max StackIndex from NodeItems with overlapping times (TaskStartMinute, TaskEndMinute similar)
                    foreach (PlanItem overlapp in this.PlannedItems) // already added ones
                    {
                        if (overlapp.NodeItem.WobPlanItem.TaskEndMinute > (nodeItem.WobPlanItem.TaskStartMinute) &&
                            newStackIndex < overlapp.StackIndex)
                        {
                            newStackIndex = overlapp.StackIndex;
                        }
                    }
                }
            }
            // Starts from -1, so with nothing to stack on the result is 0.
            newStackIndex = newStackIndex + 1;// This means that if no item is using the stackIndex, this NodeItem should get 0 and stay with no offset

            PlannedItems.Add(new PlanItem(nodeItem, spanType, newStackIndex));
        }
    }

    public class PlanRow
    {
        private CalendarLayout Parent;

        /// <summary>
        /// Columns is sized from parent.ColumnHeaders, so the headers must exist before any row is
        /// built. Cells are created only when an item lands in them.
        /// </summary>
        public PlanRow(CalendarLayout parent, RowType type, String label, Int32 startMinute)
        {
            Parent = parent;
            Label = label;
            RowType = type;
            StartMinute = startMinute;
            Columns = new PlanColumn[parent.ColumnHeaders.Length];
            Slices = 0;
        }

        public void Add(AssortmentItem nodeItem, SpanType continuity)
        {
            // A date outside the period goes into the last column. This needs at least one column.
            int columnIndex = Parent.ColumnIndex(nodeItem.WobPlanItem.Date);

            if (columnIndex == -1)
            {
                columnIndex = Columns.Length - 1; // last, overflow
            }
            if (Columns[columnIndex] == null)
            {
                Columns[columnIndex] = new PlanColumn();
                ColumnsOccupied = true;
            }

            Columns[columnIndex].Add(nodeItem, continuity, RowType);


            // For List rows, Slices is the largest item count of any cell and each cell spans 1.
            // Hour rows always have 4 slices and each cell spans its own item count.
            if (RowType == RowType.List) // Due Date & Anytime
            {
                // Calc Slices
                foreach (PlanColumn col in Columns)
                {
                    if (col != null && Slices < col.PlannedItems.Count) Slices = col.PlannedItems.Count;
                }

                Columns[columnIndex].Slices = 1; // planned.Count will not be able to tell to avoid repeating these cells
            }
            else
            {
                this.Slices = 4;
                Columns[columnIndex].Slices = Columns[columnIndex].PlannedItems.Count; // planned.Count will not be able to tell to avoid repeating these cells
            }
        }

        public Double UITop { get; set; }
        public Double UIHeight { get; set; }
        public Object UILine { get; set; }
        public Object UILabel { get; set; }

        public String Label { get; set; }
        public RowType RowType { get; set; }
        public int StartMinute { get; private set; }
        public PlanColumn[] Columns { get; private set; }
        public int Slices { get; set; }
        public bool ColumnsOccupied { get; private set; }
    }

    /// <summary>
    /// These structs are used to mark the Task & Anytime cells in a Day view or Day column in the Week view on the calendar where nodes can be dropped to quickly adjust due dates and task times. These structs only record items currently in view, and they are themselves also generated only for items intersecting the current view.
    /// </summary>
    public struct PlaceholderTimeSlot
    {
        /// <summary>
        /// Row Index. Add, Row 0: Due Date, Row 1: Anytime, Row 2-25: Each hour 
        /// </summary>
        public int Row { get; set; }
        /// <summary>
        /// Column Index. For entire thing/undefined/overflow use the last one (Array.Length-1)
        /// </summary>
        public int Column { get; set; }
        public DateTime Date { get; set; }
        public int StartMinute { get; set; }
        public int DurationMinutes { get; set; }
    }

    /// <summary>
    /// Represents the layout of the WobCanvases across a time span.
    /// </summary>
    public class CalendarLayout
    {
        private Assortment Assortment;

        /// <summary>
        /// Hour rows follow these, so hour h is row h + 2; 9:00 is row 11.
        /// </summary>
        private const Int32 SpecialRows = 2; // DueDate, Anytime
        public const Int32 DueDateRowIndex = 0;
        public const Int32 TaskTimeUnspecifiedRowIndex = 1;

        // GUI
        public Boolean UIReferencesSetup { get; set; }
        public PlanRow[] Rows { get; private set; }
        public ColumnHeader[] ColumnHeaders { get; private set; }
        public Double UIColumnWidth;

        public String GetColumnLabel(Int32 columnIndex)
        {
            // Indexes past the last header give "Undefined".
            if (columnIndex >= ColumnHeaders.Length) return "Undefined";
            return MCalendar.ToStringUserFriendly(ColumnHeaders[columnIndex].Date);
        }

        /// <summary>
        /// Get the row index. List items (Anytime, Due Date) are rows 0-1, and then hours follow. 
        /// </summary>
        /// <param name="hour"></param>
        /// <returns></returns>
        private Int32 RowIndex(Int32 hour)
        {
            return SpecialRows + hour;
        }

        /// <summary>
        /// Get the column index for the given Date range
        /// </summary>
        internal Int32 ColumnIndex(DateTime date)
        {
            // Returns -1 when no column has that day.
            return Array.FindIndex(ColumnHeaders, ch => ch.Date.Date == date.Date);
        }

        // Constructor

        public CalendarLayout(Assortment assortment)
        {
            // Refresh reads PeriodLength, UserPeriodStartDate and Items, so the assortment must
            // already have them set.
            this.Assortment = assortment;
            Refresh();
        }

        // methods

        /// <summary>
        /// Updates the calendar based on the latest references set on the parent Assortment.
        /// </summary>
        public void Refresh()
        {
            // Reset 
            ColumnHeaders = new ColumnHeader[Assortment.PeriodLength];
            // One column per day, consecutive from UserPeriodStartDate.
            for (int x = 0; x < Assortment.PeriodLength; x++)
            {
                ColumnHeaders[x] = new ColumnHeader(Assortment.UserPeriodStartDate.AddDays(x));
            }

            // Headers are built first because each PlanRow sizes its Columns from them. Layout is
            // 26 rows: Due, Anytime, then hours 0 to 23.
            Rows = new PlanRow[26]; // 2 constants that go at the beginning & then 24 hours of the day are given a row.
            Rows[DueDateRowIndex] = new PlanRow(this, RowType.List, "Due", -200);
            Rows[TaskTimeUnspecifiedRowIndex] = new PlanRow(this, RowType.List, "Anytime", -100);
            for (int x = 0; x < 24; x++)
            {
                Rows[SpecialRows + x] = new PlanRow(this, RowType.Hour, x + ":00", x * 60);
            }

            // NodeItems
            if (Assortment.Items != null)
            {
                // Items are placed in enumeration order, and Hour-row stacking depends on that
                // order.
                foreach (var item in Assortment.Items)
                {
                    this.Add(item);
                }
            }

            // Rows and headers are new objects, so UI references set on the old ones no longer
            // apply.
            UIReferencesSetup = false;
        }

        /// <summary>
        /// Add an list item to the GUI calendar as a row & cell reference into a new PlanItem. The gui will then use the GUI-properties of these objects to render Calendar Items onto the Calendar Canvas GUI.
        /// </summary>
        public void Add(AssortmentItem nodeItem)
        {
            WobPlanItem plannedItem = nodeItem.WobPlanItem;

            SpanType continuity;
            int gridRowIndex = DueDateRowIndex;

            int hourStart = -1;
            int hourEnd = -1;

            // A due date always goes to row 0, whatever its time. A task time with zero duration
            // goes to the Anytime row.
            if (plannedItem.Type == WorkPlanItemType.DueDate)
            {
                gridRowIndex = DueDateRowIndex; // Row Index: 0 is Due Date row
                continuity = SpanType.OneSlot;
            }
            else if (plannedItem.TaskDurationMinutes == 0)
            {
                gridRowIndex = TaskTimeUnspecifiedRowIndex; // Anytime row index
                continuity = SpanType.OneSlot;
            }
            else
            {// Task Time has a duration
             // Set some values relative to Hours: beginning & end
                hourStart = Math.Min(plannedItem.TaskStartMinute / 60, 23);
                // An end exactly on the hour belongs to the hour before, and start is capped at
                // 23. Example: 540 to 720 gives hours 9 to 11, and 570 to 615 gives hours 9 to 10.
                // End is then clamped to 0 to 23.
                hourEnd = (plannedItem.TaskEndMinute / 60) + (plannedItem.TaskEndMinute % 60 == 0 ? -1 : 0);
                gridRowIndex = RowIndex(hourStart);

                // guard against out of range?
                if (hourEnd < 0) { hourEnd = 0; }
                if (hourEnd > 23) { hourEnd = 23; }

                // Span 1 or more slots with starthour lable
                continuity = hourStart == hourEnd ? SpanType.OneSlot : SpanType.StartHour; // span many tag
            }

            // The first row gets OneSlot, or StartHour when the task covers more than one hour.
            Rows[gridRowIndex].Add(nodeItem, continuity);

            // for duration of CalendarItem being at least 1 hour or rows, tap the rows as well
            if (continuity != SpanType.OneSlot)
            {
                int spacerRow = 1;
                // Walks the following hours, marking each ThroughHour. The hour equal to hourEnd,
                // or hour 23, is marked LastDay and ends the loop. Example: hours 9 to 11 give row
                // 11 StartHour, row 12 ThroughHour and row 13 LastDay.
                while (continuity != SpanType.OneSlot && continuity != SpanType.EndHour && continuity != SpanType.LastDay)
                {
                    if (continuity == SpanType.StartHour || continuity == SpanType.ThroughHour)
                    {
                        // finalday
                        continuity = (hourStart + spacerRow) == hourEnd || (hourStart + spacerRow) == 23 ? SpanType.LastDay : SpanType.ThroughHour;
                        gridRowIndex = RowIndex(hourStart + spacerRow);
                        Rows[gridRowIndex].Add(nodeItem, continuity);
                    }

                    spacerRow++;
                }
            }
        }

    }
}
