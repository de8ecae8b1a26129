using System;
using System.Collections.Generic;
using System.Linq;
using Pursuit.Core.LocalDBSchema;

namespace Pursuit.Core
{
    /// <summary>
    /// Holds a wob's plan items and derives PlanPeriodItem, DueDateItem, NextTaskItem, LastTaskItem
    /// and the counters from them. WobPlanItem.Null is the "none" value for these references, not
    /// C# null.
    /// </summary>
    public class WobPlan : WobRelations
    {
        //// True while LoadPlanFromDB(), LoadEpisodeFromDB() or UpdateEpisodeFromDB() are running so they don't trigger OnEpisodeChanged()
        private bool IgnoreOnChangeEvent;

        //// Attributes specific to a Plan ("Work Plan") Wob
        /// <summary>
        /// WorkPlan contains all of a Wob's WobPlanItems: PlanPeriod, DueDate, TaskTimes, JournalEntries.
        /// The WorkPlan constitutes the list of Planned Episodes we use to filter queries by date without
        /// having to cache other Wob details.
        /// </summary>
        internal List<WobPlanItem> WorkPlan { get; private set; }
        /// <summary>
        /// PlanPeriodItem is a reference to the Episode that contains the Wob's overall work plan.
        /// </summary>
        public WobPlanItem PlanPeriodItem { get; private set; }
        /// <summary>
        /// NextPlanItem is a reference to the earliest planned date for this Wob (other than its PlanPeriod),
        /// computed to be the earlier of DueDateItem or NextTaskItem.
        /// If both exist on the same day, the DueDateItem prevails.
        /// </summary>
        public WobPlanItem NextPlanItem { get; private set; }
        /// <summary>
        /// DueDateEpisode contains a reference to this Wob's DueDate Episode. Null if no DueDate Episode exists.
        /// </summary>
        public WobPlanItem DueDateItem { get; private set; }
        /// <summary>
        /// NextTaskEpisode contains a reference to the next upcoming TaskTime Episode for this Wob.
        /// If no future TaskTimes exist, NextTaskEpisode=null.
        /// </summary>
        public WobPlanItem NextTaskItem { get; private set; }
        /// <summary>
        /// LastTaskEpisode is the last TaskTime episode that is in the past, relative to the current Date.
        /// </summary>
        public WobPlanItem LastTaskItem { get; private set; }

        /// <summary>
        /// Indicator flags to determine if a Wob should be placed in a To-Do List
        /// </summary>
        public bool IsToDo
        {
            get
            {
                // ToDo if the Work has been Marked now (or ever was Marked Now) - no Waiting
                return IsActionable && !IsDone;
            }
        }
        public bool IsQueued
        {
            get
            {
                return IsActionable && !IsDone && !IsDeferred;
            }
        }
        public bool IsInProgress
        {
            get
            {
                // Compares statuses by their integer values, so these checks depend on the
                // declaration order of WorkPlanItemStatus. The same holds for the other Status
                // comparisons in this class.
                return IsActionable && !IsDone && !IsDeferred && this.PlanPeriodItem != WobPlanItem.Null
                        && PlanPeriodItem.IsPlanSet && (int)PlanPeriodItem.Status <= (int)WorkPlanItemStatus.Completed;
            }
        }
        public DateTime? DueDate { get { return DueDateItem.DueDate; } }
        public bool HasPlanPeriod { get { return this.PlanPeriodItem != WobPlanItem.Null; } }
        public DateTime? PlanStartDate { get { return PlanPeriodItem.PlanStartDate; } }
        public DateTime? PlanEndDate { get { return PlanPeriodItem.PlanEndDate; } }
        public bool HasTaskTimeToday { get; private set; }
        public bool HasTaskTimeTomorrow { get; private set; }
        public int FutureTaskTimesCount { get; private set; }
        public int PastTaskTimesCount { get; private set; }
        public int DefaultTaskDurationMinutes
        {
            get
            {
                // Falls back to 60 minutes when the last task has no positive duration.
                return this.LastTaskItem.TaskDurationMinutes > 0 ? this.LastTaskItem.TaskDurationMinutes : 60;
            }
        }
        /// <summary>
        /// Indicates whether any owned WobPlanItems are marked for Attention and need to be processed when time changes
        /// </summary>
        public bool TrackAttentionNeedOnTimeChange { get; private set; }
        /// <summary>
        /// Indicates if any WobPlanItems may have pending updates.
        /// During data flush operations, we'll load those episodes from the DB and flush only those that have changes.
        /// </summary>
        public bool UnsavedPlanChanges { get; private set; }

        internal WobPlan(WobType wobType)
            : base(wobType)
        {
            InitializeInstanceAttributes();
        }
        /// <summary>
        ///  Constructor: Copies a Wob, assigns new GUID - Wob is new record.
        /// </summary>
        /// <param name="thatPlan"></param>
        internal WobPlan(WobPlan thatPlan)
            : base(thatPlan)
        {
            InitializeInstanceAttributes();
        }
        internal WobPlan(LocalWob dbWob)
            : base(dbWob)
        {
            InitializeInstanceAttributes();
        }

        private void InitializeInstanceAttributes(DateTime? planUpdated = null)
        {
            this.WorkPlan = new List<WobPlanItem>();
            this.PlanPeriodItem = WobPlanItem.Null;
            this.NextTaskItem = WobPlanItem.Null;
            this.DueDateItem = WobPlanItem.Null;
            this.LastTaskItem = WobPlanItem.Null;
            this.NextPlanItem = WobPlanItem.Null;
            this.PastTaskTimesCount = 0;
            this.UnsavedPlanChanges = false;
        }

        /// <summary>
        /// Overrides base.UpdateWobFromDB() to update both base and plan attributes
        /// </summary>
        /// <param name="dbWob"></param>
        internal override void UpdateWobFromDB(LocalWob dbWob)
        {
            // Update base attributes
            base.UpdateWobFromDB(dbWob);
        }
        internal override LocalWob FlushToDbWob()
        {
            return base.FlushToDbWob();
        }
        internal override void ConfirmWobFlushedToDB(LocalWob dbWob)
        {
            base.ConfirmWobFlushedToDB(dbWob);
        }
        /// <summary>
        /// Suppresses OnEpisodeChanged while loading so loaded items are not marked unsaved.
        /// Attributes are then computed once at the end instead of once per item.
        /// </summary>
        internal void LoadPlanFromDB(List<LocalWobPlanItem> dbWorkPlanItems)
        {
            this.IgnoreOnChangeEvent = true;
            foreach (LocalWobPlanItem dbPlanItem in dbWorkPlanItems)
            {
                this.AddWorkPlanItem(new WobPlanItem(dbPlanItem));
            }
            this.IgnoreOnChangeEvent = false;
            this.ComputePlanAttributes();
        }
        protected void LoadEpisodeFromDB(LocalWobPlanItem dbEpisode)
        {
            this.IgnoreOnChangeEvent = true;
            this.AddWorkPlanItem(new WobPlanItem(dbEpisode));
            this.IgnoreOnChangeEvent = false;
            this.ComputePlanAttributes();
        }

        /// <summary>
        /// Updates the matching episode of this Wob from the database.
        /// </summary>
        /// <param name="dbEpisode"></param>
        protected void UpdateEpisodeFromDB(LocalWobPlanItem dbEpisode)
        {
            this.IgnoreOnChangeEvent = true;
            var matchingEpisode = this.WorkPlan.Find(e => e.ID == dbEpisode.ID);
            matchingEpisode?.UpdateFromDB(dbEpisode);
            this.IgnoreOnChangeEvent = false;
            this.ComputePlanAttributes();
        }

        /// <summary>
        /// Serializes a Wob instance to local WobPlanItem structs of type LocalWobPlanItem.
        /// 
        /// Note: This should be the only location WobPlanItem instances are serialized to structured data.
        /// </summary>
        /// <returns>A list of serialized LocalWObPlanItem structs</returns>
        internal List<LocalWobPlanItem> FlushWorkPlan()
        {
            // Null means nothing to write, whether the flag is clear or no item is dirty.
            if (!this.UnsavedPlanChanges)
                return null;  // No episodes to update

            var flushedPlanItems = new List<LocalWobPlanItem>();
            foreach (WobPlanItem planItem in this.WorkPlan)
            {
                if (planItem.UnsavedChanges)
                {
                    flushedPlanItems.Add(planItem.Flush());
                }
            }
            return ((flushedPlanItems.Count > 0) ? flushedPlanItems : null);
        }

        internal void ConfirmPlanFlushedToDB(List<LocalWobPlanItem> flushedEpisodes)
        {
            // Flush each episode that was associated with this Wob before we Flushed it to the local DB
            foreach (var episode in flushedEpisodes)
                episode.WorkPlanItem.ConfirmEpisodeFlushedToDB(episode);

            // Cleared only after each flushed item has confirmed its own record.
            this.ResetPlanChangedFlag();
        }

        /// <summary>
        /// Sets the flag that instructs AppCore to save this Wob to the local DB later.
        /// </summary>
        public void SetPlanChangedFlag()
        {
            this.UnsavedPlanChanges = true;
            this.SetWobChangedFlag();
        }
        public void ResetPlanChangedFlag()
        {
            this.UnsavedPlanChanges = false;
        }

        public bool CanHavePlanPeriod()
        {
            return WobPlan.CanTypeHavePlanPeriod(this.Type);
        }
        public static bool CanTypeHavePlanPeriod(WobType type)
        {
            return (type == WobType.Ambition || type == WobType.Pursuit || type == WobType.Target);
        }

        public WorkPlanItemPlanType GetWorkPlanItemPlanType()
        {
            return WobPlan.GetWorkPlanItemPlanType(this.Type);
        }
        public static WorkPlanItemPlanType GetWorkPlanItemPlanType(WobType type)
        {
            // Cards and Lists plan in weeks. Every other type uses the default plan type.
            return (((type == WobType.Card) || (type == WobType.List)) ? WorkPlanItemPlanType.Weeks : WorkPlanItemPlanType.Default);
        }

        public bool CanToggleToDo()
        {
            return (((this.Type == WobType.Card) || (this.Type == WobType.List))
                    && (this.DueDateItem == WobPlanItem.Null) && (this.NextPlanItem == WobPlanItem.Null));
        }

        public bool CanToggleQueued()
        {
            return ((this.Type == WobType.Card) || (this.Type == WobType.List));
        }

        public bool CanHaveDueDate()
        {
            return WobPlan.CanHaveDueDate(this.Type);
        }
        public static bool CanHaveDueDate(WobType type)
        {
            return ((type == WobType.Pursuit) || (type == WobType.Target) || (type == WobType.List) || (type == WobType.Card));
        }
        public bool CanHaveTaskTime()
        {
            return WobPlan.CanHaveTaskTime(this.Type);
        }
        public static bool CanHaveTaskTime(WobType type)
        {
            return ((type == WobType.List) || (type == WobType.Card));
        }
        public bool IsTrackableType()
        {
            return WobPlan.IsTrackableType(this.Type, this.IsActionable);
        }
        public static bool IsTrackableType(WobType type, bool isActionable)
        {
            return ((isActionable && type == WobType.Pursuit) || (isActionable && type == WobType.Target));
        }

        ///<summary>
        /// Based on the current value of Type and properties of this Wob and its WorkPlan
        /// </summary>
        public WorkPlanItemStatus WorkPlanStatus
        {
            get
            {
                // Precedence works as follows. The due date status wins unless it is past Upcoming
                // and no pending next task outranks it. A next task with status Overdue or higher
                // wins next. Otherwise the plan period gives PlanOngoing, or its own status from
                // Completed upward. With no open plan period, the result is Next, or Future when
                // deferred. Items that are not actionable or are done return None.
                if (this.IsActionable && !this.IsDone) // Don't need to compute plan status if Wob isn't actionable or Done
                {
                    // A Kind Of Common Case
                    if (this.DueDateItem == WobPlanItem.Null
                        || ((int)this.DueDateItem.Status > (int)WorkPlanItemStatus.Upcoming
                            && (this.NextTaskItem == WobPlanItem.Null
                                || this.NextTaskItem.IsDone
                                || ((int)this.DueDateItem.Status > (int)this.NextTaskItem.Status)
                                )))
                    {
                        // Common Case
                        if (this.NextTaskItem == WobPlanItem.Null || this.NextTaskItem.IsDone
                        || (int)this.NextTaskItem.Status < (int)WorkPlanItemStatus.Overdue)
                        {
                            if (this.PlanPeriodItem == WobPlanItem.Null || this.PlanPeriodItem.IsDone)
                            {
                                return (this.IsDeferred) ? WorkPlanItemStatus.Future : WorkPlanItemStatus.Next;
                            }
                            else
                            { // Uncommon Case
                                if ((int)this.PlanPeriodItem.Status < (int)WorkPlanItemStatus.Completed)
                                    return WorkPlanItemStatus.PlanOngoing;
                                else
                                    return this.PlanPeriodItem.Status;
                            }
                        }
                        return this.NextTaskItem.Status;  // Uncommon Case
                    }
                    return this.DueDateItem.Status;
                }
                return WorkPlanItemStatus.None;
            }
        }

        public void SetToDo(bool makeToDo)
        {
            if (!this.CanToggleToDo())
                return;

            if (makeToDo)
            {
                if (!this.IsActionable)
                {
                    this.SetActionable(true);
                    this.SetDeferred(true);
                }
                if (this.IsDone)
                {
                    this.SetDone(false);
                }
            }
            else if (this.LastTaskItem != WobPlanItem.Null)
            {
                this.SetDone(true);
            }
            else
            {
                this.SetActionable(false);
            }
        }
        public void SetQueued(bool makeQueued)
        {
            if (makeQueued)
            {
                // SetToDo(true) can defer the wob, so un-deferring must come after it.
                if (!this.IsToDo)
                    this.SetToDo(true);
                this.SetDeferred(false);
            }
            else
            {
                this.SetDeferred(true);
            }
        }

        /// <summary>
        /// Plans this Wob to be Next
        /// If not ToDo, make it ToDo and Next
        /// If ToDo and maybe Later, make it Next
        /// If ToDo and Next, Mark as Done
        /// If ToDo and Done, mark ToDo and maybe Later
        /// </summary>
        public void ToggleNext()
        {
            if (!this.IsActionable)
            {
                this.ToggleActionable(); // !ToDo -> ToDo & Next
            }
            else if (this.IsDone)
            {
                this.SetDone(false); // ToDo & Done -> ToDo
            }
            else if (!this.IsDeferred && this.DueDateItem == WobPlanItem.Null)
            {
                this.ToggleActionable(); // If ToDo & Next, pressing Next turns off ToDo
            }
            // Runs after every branch above, so an actionable wob always ends up not deferred.
            if (this.IsActionable && this.IsDeferred)
            {
                this.ToggleDeferred();
            }

            // Update linked wob plan items
            if (this.DueDateItem != WobPlanItem.Null)
                this.DueDateItem.SetDone(this.IsDone);
        }

        /// <summary> "Some Day"
        /// Plans this Wob to be Later. ToDo if this Wob is marked for Now or had been marked for Now in the past.
        /// If not ToDo, make it ToDo and Later
        /// If ToDo and not yet Next, make it Later
        /// If ToDo and Later, but marked Done
        /// If ToDo and Next, mark as Later
        /// </summary>
        public void ToggleLater()
        {
            if (!this.IsActionable)
            {
                this.ToggleActionable(); // !ToDo -> ToDo & Next
            }
            else if (this.IsDone)
            {
                this.SetDone(false); // ToDo & Done -> ToDo
            }
            else if (this.IsDeferred && this.DueDateItem == WobPlanItem.Null)
            {
                this.ToggleActionable(); // If ToDo & Later, pressing turns off ToDo
            }
            // Runs after every branch above, so an actionable wob always ends up deferred.
            if (this.IsActionable && !this.IsDeferred)
            {
                this.ToggleDeferred();
            }

            // Update linked wob plan items
            if (this.DueDateItem != WobPlanItem.Null)
                this.DueDateItem.SetDone(this.IsDone);
        }

        /// <summary>
        /// Toggles this Wob as done and sets its PlanPeriodItem to match.
        /// Not supported for Cards and Lists.
        /// </summary>
        public void ToggleDone()
        {
            // Card and List done state is derived from their due date and task times in
            // ComputePlanAttributes, so it cannot be toggled directly.
            if (this.Type == WobType.Card || this.Type == WobType.List)
                throw new NotSupportedException();

            this.SetDone(!this.IsDone);

            if (this.PlanPeriodItem != WobPlanItem.Null)
                this.PlanPeriodItem.SetDone(this.IsDone);
        }

        /// <summary>
        /// With no plan period, returns an item that is not attached to the wob, preset from the
        /// wob's plan type and state; it is not added to WorkPlan. With an existing plan period,
        /// returns it when no item is passed, and otherwise copies it into the passed item and
        /// returns null.
        /// </summary>
        public WobPlanItem GetPlanPeriodItem(WobPlanItem workPlanItem = null)
        {
            if (this.PlanPeriodItem == WobPlanItem.Null)
            {
                // Create and return new WobPlanItem
                if (workPlanItem == null)
                    workPlanItem = new WobPlanItem(WorkPlanItemType.PlanPeriod, false);

                workPlanItem.SetPlanType(this.GetWorkPlanItemPlanType());
                if (this.IsDeferred)
                    workPlanItem.SetPlanDeferred();
                else if (this.IsActionable)
                    workPlanItem.SetPlanNext();
                else
                    workPlanItem.SetPlanNoAction();

                return workPlanItem;
            }
            else if (workPlanItem == null)
            {
                // Return PlanPeriodItem
                return this.PlanPeriodItem;
            }
            else if (workPlanItem != this.PlanPeriodItem)
            {
                // Copy PlanPeriodItem
                workPlanItem.Copy(this.PlanPeriodItem);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Sets the PlanPeriodItem.PlanStartDate to targetStartDate and persists the value
        /// </summary>
        /// <param name="targetStartDate">Null = Unknown or N/A, meaning "Now"</param>
        public void SetPursuitStartDate(DateTime? targetStartDate)
        {
            if (this.PlanPeriodItem == WobPlanItem.Null)
            {
                if (targetStartDate != null)
                {
                    // Create and set Episodic record - it will be published when user leaves the page.
                    var workPlanitem = new WobPlanItem(WorkPlanItemType.PlanPeriod, true);
                    workPlanitem.SetPlanStartDate(targetStartDate);
                    this.SetPlanPeriod(workPlanitem);
                }
            }
            else
            {
                // A period with neither a start date nor an end date is removed rather than kept
                // empty.
                if (targetStartDate == null && this.PlanPeriodItem.PlanEndDate == null)
                {
                    this.PlanPeriodItem.OnRemoved();
                }
                else
                {
                    this.PlanPeriodItem.SetPlanStartDate(targetStartDate);
                }
            }
        }
        /// <summary>
        /// Sets the PlanPeriodItem.PlanEndDate to targetEndDate and persists the value
        /// </summary>
        /// <param name="targetEndDate">Null = Unknown or N/A, meaning "Never"</param>
        public void SetPursuitEndDate(DateTime? targetEndDate)
        {
            if (this.PlanPeriodItem == WobPlanItem.Null)
            {
                if (targetEndDate != null)
                {
                    // Create and set Episodic record - it will be published when user leaves the page.
                    var workPlanitem = new WobPlanItem(WorkPlanItemType.PlanPeriod, true);
                    workPlanitem.SetPlanStartDate(null);
                    workPlanitem.SetPlanEndDate(targetEndDate);
                    this.SetPlanPeriod(workPlanitem);
                }
            }
            else
            {
                // A period with neither a start date nor an end date is removed rather than kept
                // empty.
                if (targetEndDate == null && this.PlanPeriodItem.PlanStartDate == null)
                {
                    this.PlanPeriodItem.OnRemoved();
                }
                else
                {
                    this.PlanPeriodItem.SetPlanEndDate(targetEndDate);
                }
            }
        }

        // Plans
        public void SetPlanPeriod(WobPlanItem value)
        {
            // Items marked Next, Deferred or NoAction act as commands. They remove the current
            // plan period and set the wob's flags, and the passed item itself is never stored.
            if (value.IsPlanNext)
            {
                if (this.PlanPeriodItem != WobPlanItem.Null)
                    this.PlanPeriodItem.OnRemoved();

                if (!this.IsActionable)
                    this.ToggleActionable();
                if (this.IsDeferred)
                    this.ToggleDeferred();
            }
            else if (value.IsPlanDeferred)
            {
                if (this.PlanPeriodItem != WobPlanItem.Null)
                    this.PlanPeriodItem.OnRemoved();

                if (!this.IsDeferred)
                    this.ToggleDeferred();
            }
            else if (value.IsPlanNoAction)
            {
                if (this.PlanPeriodItem != WobPlanItem.Null)
                    this.PlanPeriodItem.OnRemoved();

                if (this.IsActionable)
                    this.ToggleActionable();
            }
            else if (this.PlanPeriodItem == WobPlanItem.Null)
            {
                // Stored through CreateOrRecycleWorkPlanItem, which copies value into a recycled
                // or new item, so value itself is not kept.
                this.PlanPeriodItem = this.CreateOrRecycleWorkPlanItem(WorkPlanItemType.PlanPeriod, workPlanItem: value);
            }
            else if (this.PlanPeriodItem != value)
            {
                this.PlanPeriodItem.Copy(value);
            }
        }
        public void RemovePlanPeriod()
        {
            if (this.PlanPeriodItem != WobPlanItem.Null)
                this.PlanPeriodItem.OnRemoved();
        }

        // DueDate
        public WobPlanItem GetDueDateItem(WobPlanItem workPlanItem = null)
        {
            // With no due date, a passed item is reset by copying a fresh DueDate item into it
            // before it is returned.
            if (this.DueDateItem == WobPlanItem.Null)
            {
                // Create and return new WobPlanItem
                if (workPlanItem == null)
                {
                    workPlanItem = new WobPlanItem(WorkPlanItemType.DueDate, false);
                }
                else
                {
                    workPlanItem.Copy(new WobPlanItem(WorkPlanItemType.DueDate, false));
                }
                return workPlanItem;
            }
            else if (workPlanItem == null)
            {
                // Return DueDateItem
                return this.DueDateItem;
            }
            else if (workPlanItem != this.DueDateItem)
            {
                // Copy DueDateWorkPlanitem
                workPlanItem.Copy(this.DueDateItem);
                return null;
            }

            return null;
        }
        public void SetDueDate(WobPlanItem value)
        {
            // Passing the current DueDateItem instance changes nothing.
            if (this.DueDateItem == value)
                return;

            // A null DueDate on value removes the existing due date.
            if (value.DueDate != null)
            {
                if (this.DueDateItem == WobPlanItem.Null)
                {
                    this.DueDateItem = this.CreateOrRecycleWorkPlanItem(WorkPlanItemType.DueDate, workPlanItem: value);
                }
                else
                {
                    this.DueDateItem.Copy(value);
                }
            }
            else
            {
                if (this.DueDateItem != WobPlanItem.Null)
                    this.DueDateItem.OnRemoved();
            }

            return;
        }
        public void SetDueDate(DateTime date)
        {
            // EndOfTime is ignored, and any existing due date is left as it is.
            if (DateTime.Equals(date, MCalendar.EndOfTime))
                return;

            if (this.DueDateItem == WobPlanItem.Null)
            {
                // Create new DueDate
                CreateOrRecycleWorkPlanItem(WorkPlanItemType.DueDate, date);
            }
            else
            {
                this.DueDateItem.SetDueDate(date);
            }
        }
        public void RemoveDueDate()
        {
            if (this.DueDateItem != WobPlanItem.Null)
                this.DueDateItem.OnRemoved();
        }

        public void AddTaskTime(DateTime date,
            int? taskStartMinute = null, int? taskDurationMinutes = null)
        {
            // No start minute gives start 0 and duration 0. A start with no duration gives
            // duration 0.
            this.CreateOrRecycleWorkPlanItem(WorkPlanItemType.TaskTime, date,
                taskStartMinute: taskStartMinute, taskDurationMinutes: taskDurationMinutes);
        }

        public void MoveNextTaskTimeToDayBefore()
        {
            // With no pending task, a task is created today instead of moving an existing one.
            if (this.NextTaskItem == WobPlanItem.Null)
            {
                this.CreateOrRecycleWorkPlanItem(WorkPlanItemType.TaskTime, dateValue: MCalendar.Today);
            }
            else
            {
                this.NextTaskItem.Decrease();
            }
        }
        public void MoveNextTaskTimeToDayAfter()
        {
            if (this.NextTaskItem == WobPlanItem.Null)
            {
                this.CreateOrRecycleWorkPlanItem(WorkPlanItemType.TaskTime, dateValue: MCalendar.Tomorrow);
            }
            else
            {
                this.NextTaskItem.Increase();
            }
        }
        public void MoveNextTaskTimeByDays(int byDays)
        {
            var date = MCalendar.Today.AddDays(byDays);
            if (this.NextTaskItem == WobPlanItem.Null)
            {
                this.CreateOrRecycleWorkPlanItem(WorkPlanItemType.TaskTime, dateValue: date);
            }
            else
            {
                this.NextTaskItem.SetTaskDate(date);
            }
        }

        /// <summary>
        /// Sets the journal entry of this Wob for the given date, creating it if needed.
        /// </summary>
        /// <param name="entryDate"></param>
        /// <param name="effectiveness"></param>
        public WobPlanItem SetJournalEntry(DateTime entryDate, JournalItemEffectiveness effectiveness)
        {
            WobPlanItem journalEntry = this.GetJournalEntryItem(entryDate);
            // NoEntry for a date with no entry creates nothing and returns null.
            if (journalEntry == null && effectiveness != JournalItemEffectiveness.NoEntry)
            {
                journalEntry = this.CreateOrRecycleWorkPlanItem(WorkPlanItemType.JournalEntry, dateValue: entryDate);
            }
            if (journalEntry != null)
                this.SetJournalEntry(journalEntry, effectiveness);
            return journalEntry;
        }
        public void SetJournalEntry(WobPlanItem journalEntry, JournalItemEffectiveness effectiveness)
        {
            if (journalEntry == null)
            {
                throw (new Exception("JournalEntry parameter cannot be null."));
            }
            else if (effectiveness != JournalItemEffectiveness.NoEntry)
            {
                journalEntry.SetJournalEntry(effectiveness);

                // Because workPlanItem.SetJournalEntry() persists a property change, see if the entry needs to be added to List
                if (journalEntry.State == WorkPlanItemState.Ghost)
                {
                    journalEntry.OnAdded();
                    this.AddWorkPlanItem(journalEntry);
                }
            }
            else if (journalEntry.State != WorkPlanItemState.Ghost)
            {
                journalEntry.OnRemoved();
            }
        }
        public WobPlanItem GetJournalEntryItem(DateTime entryDate)
        {
            // Dates are matched by exact DateTime equality, so a time part must match as well.
            // Deleted entries are skipped.
            return this.WorkPlan.Find(
                (wpi) => wpi.Type == WorkPlanItemType.JournalEntry && wpi.State != WorkPlanItemState.Deleted
                                                                   && wpi.Date == entryDate);
        }

        /// <summary>
        /// Returns the JournalEntry effectiveness property of the journal entry for the input date.
        /// </summary>
        /// <param name="entryDate"></param>
        /// <returns></returns>
        public JournalItemEffectiveness GetJournalEntry(DateTime entryDate)
        {
            return this.GetJournalEntryItem(entryDate)?.JournalEntryEffectiveness ?? JournalItemEffectiveness.NoEntry;
        }
        /// <summary>
        /// Returns the JournalEntry effectiveness code of the input journalEntryItem
        /// For use when iterating over the JournalItemEntries of a Wob
        /// </summary>
        /// <param name="journalEntryItem"></param>
        /// <returns></returns>
        public JournalItemEffectiveness GetJournalEntry(WobPlanItem journalEntryItem)
        {
            return journalEntryItem.JournalEntryEffectiveness;
        }

        #region Internal Methods

        /// <summary>
        /// Called by AppCore to update all plans for Wobs that have had their dates change.
        /// </summary>
        internal void OnCurrentDateChanged()
        {
            WorkPlanItemStatus prevStatus;
            bool resetTodayTasks = false;

            foreach (var planItem in this.WorkPlan)
            {
                if (planItem.State != WorkPlanItemState.Deleted)
                {
                    prevStatus = planItem.Status;
                    // Statuses depend on today's date, so every live item is re-evaluated before
                    // attributes are recomputed.
                    planItem.OnCurrentDateChanged();
                    if (!resetTodayTasks)
                    {
                        resetTodayTasks = (planItem.Type == WorkPlanItemType.TaskTime
                            && planItem.Status != prevStatus && planItem.Status == WorkPlanItemStatus.ScheduleUpcoming
                            && !planItem.IsDone);
                    }
                }
            }

            this.ComputePlanAttributes();
        }

        internal void EvaluateAttentionNeedOnTimeChanged()
        {
            var markModified = false;
            // The recently updated mark on the next task is dropped once more than a minute has
            // passed since the wob was updated.
            if (this.NextTaskItem.IsRecentlyUpdated && DateTime.Now > this.Updated.AddMinutes(1))
            {
                this.NextTaskItem.IsRecentlyUpdated = false;
            }

            // Indicate Agent should display this reminder because its due in 5 minutes, or was moved up by user to before that window but is still pending.
            if (!this.NextTaskItem.IsReminderTimeSet && !this.NextTaskItem.IsRecentlyUpdated
                && this.NextTaskItem.IsToday && MCalendar.NowMinute > (this.NextTaskItem.TaskStartMinute - 5))
            {
                this.NextTaskItem.ReminderTime = MCalendar.Now;
                markModified = true;
            }
            if (markModified)
                AppCore.MemStore.FlagWobForViewUpdate((WorkObject)this);
        }
        #endregion // Internal Methods

        #region Private Methods

        /// <summary>
        /// Copies through CreateOrRecycleWorkPlanItem, so the stored item is a recycled or new
        /// instance, not workPlanItemToCopy.
        /// </summary>
        public void CopyWorkPlanItem(WobPlanItem workPlanItemToCopy)
        {
            this.CreateOrRecycleWorkPlanItem(workPlanItemToCopy.Type, workPlanItem: workPlanItemToCopy);
        }

        /// <summary>
        /// Creates a work plan item of the given type, reusing a deleted one if available, and adds it to the WorkPlan.
        /// </summary>
        /// <returns></returns>
        private WobPlanItem CreateOrRecycleWorkPlanItem(WorkPlanItemType wpiType,
                DateTime? dateValue = null, WobPlanItem workPlanItem = null,
                int? taskStartMinute = null, int? taskDurationMinutes = null)
        {
            // Check for discarded episode we can reuse
            var prevDeleted = this.WorkPlan.Find(e => e.State == WorkPlanItemState.Deleted);
            if (prevDeleted != null)
            {
                prevDeleted.SetType(wpiType);
            }
            else
            {
                prevDeleted = new WobPlanItem(wpiType, true);
            }

            // A template item takes priority over dateValue. With neither, the call throws. Types
            // other than the four handled below throw as well.
            if (workPlanItem != null)
            {
                prevDeleted.Copy(workPlanItem);
            }
            else
            {
                if (dateValue != null)
                {
                    switch (wpiType)
                    {
                        case WorkPlanItemType.PlanPeriod:
                            // For a plan period, a date sets only the start date.
                            prevDeleted.SetPlanStartDate(dateValue.Value);
                            break;
                        case WorkPlanItemType.DueDate:
                            prevDeleted.SetDueDate(dateValue.Value);
                            break;
                        case WorkPlanItemType.TaskTime:
                            if (taskStartMinute != null)
                                prevDeleted.SetTaskDateTimeDuration(dateValue.Value, taskStartMinute.Value, taskDurationMinutes ?? 0);
                            else
                                prevDeleted.SetTaskDateTimeDuration(dateValue.Value, 0, 0);
                            break;
                        case WorkPlanItemType.JournalEntry:
                            prevDeleted.SetJournalEntryDate(dateValue.Value);
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
                else
                {
                    throw new Exception("CreateOrRecycleWorkPlanItem() requires either a Date or a WorkPlanItem parameter, none were provided.");
                }
            }

            this.AddWorkPlanItem(prevDeleted);
            return prevDeleted;
        }

        public void AddWorkPlanItem(WobPlanItem workPlanItem)
        {
            // A Deleted item is treated as already held in WorkPlan, so it is only reactivated.
            // Adding it again would put it in the list twice.
            if (workPlanItem.State == WorkPlanItemState.Deleted)
            {
                workPlanItem.OnAdded();
                return;
            }

            workPlanItem.SetWob(this);
            // An item with the default plan type takes this wob's plan type.
            if (workPlanItem.PlanType == WorkPlanItemPlanType.Default)
                workPlanItem.SetPlanType(this.GetWorkPlanItemPlanType());

            this.WorkPlan.Add(workPlanItem);
            this.OnEpisodeChanged(workPlanItem);
        }

        /// <summary>
        /// Triggers the Plan to set PlanChangedFlag upon change so Agent will save the Plan upon app shutdown.
        /// Also has responsibility to reset WobPlan attributes, currently encapsulated in ComputePlanAttributes() method.
        /// </summary>
        /// <param name="changedPlanItem"></param>
        internal void OnEpisodeChanged(WobPlanItem changedPlanItem)
        {
            if (this.IgnoreOnChangeEvent)
                return;

            this.SetPlanChangedFlag();
            // Journal entries do not feed any computed attribute, so they only mark the plan
            // unsaved.
            if (changedPlanItem.Type != WorkPlanItemType.JournalEntry)
                this.ComputePlanAttributes();
        }

        internal void ComputePlanAttributes()
        {
            bool markModified = false;

            // Clear reminderTime so NextTaksItem will trigger it as an attention-required item for the notification agent
            if (this.NextTaskItem != WobPlanItem.Null && this.NextTaskItem.IsReminderTimeSet)
            {
                this.NextTaskItem.ReminderTime = null;
                markModified = true;
            }
            if (this.DueDateItem != WobPlanItem.Null && this.DueDateItem.IsReminderTimeSet)
            {
                this.DueDateItem.ReminderTime = null;
                markModified = true;
            }

            // Organize WorkPlan by date and notification requirements for faster review
            this.WorkPlan = this.WorkPlan.OrderBy(e => e.IsPast ? MCalendar.Yesterday : e.Date).ThenByDescending(e => e.Date).ThenBy(e => e.TaskStartHHMM).ToList();

            // Reset computed plan attributes
            this.PlanPeriodItem = WobPlanItem.Null;
            this.NextTaskItem = WobPlanItem.Null;
            this.HasTaskTimeToday = false;
            this.HasTaskTimeTomorrow = false;
            this.DueDateItem = WobPlanItem.Null;
            this.LastTaskItem = WobPlanItem.Null;
            this.PastTaskTimesCount = 0;
            this.FutureTaskTimesCount = 0;
            // If more than one live PlanPeriod or DueDate exists, the last one in sorted order is
            // kept.
            foreach (var planItem in this.WorkPlan)
            {
                if (planItem.State != WorkPlanItemState.Deleted)
                {
                    switch (planItem.Type)
                    {
                        case WorkPlanItemType.PlanPeriod:
                            this.PlanPeriodItem = planItem;
                            break;
                        case WorkPlanItemType.DueDate:
                            this.DueDateItem = planItem;
                            break;
                        case WorkPlanItemType.TaskTime:
                            // Only leave notify set for PlanItems in the future
                            if (!planItem.IsDone && planItem.IsTodayOrFuture)
                            {
                                if (this.NextTaskItem == WobPlanItem.Null)
                                {
                                    this.NextTaskItem = planItem;
                                }
                                if (!this.HasTaskTimeToday && planItem.IsToday)
                                {
                                    this.HasTaskTimeToday = true;
                                }
                                if (!this.HasTaskTimeTomorrow && planItem.IsTomorrow)
                                {
                                    this.HasTaskTimeTomorrow = true;
                                }
                                this.FutureTaskTimesCount++;
                            }
                            else
                            {
                                if (this.LastTaskItem == WobPlanItem.Null)
                                {
                                    this.LastTaskItem = planItem;
                                }
                                this.PastTaskTimesCount++;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            if (this.DueDateItem == WobPlanItem.Null && this.NextTaskItem != WobPlanItem.Null)
            {
                this.NextPlanItem = this.NextTaskItem;
            }
            else
            {
                // On the same date the due date wins, because the comparison is <=.
                this.NextPlanItem = ((this.DueDateItem.Date <= this.NextTaskItem.Date) ? this.DueDateItem : this.NextTaskItem);
            }

            // For Cards and Lists, the plan drives the wob's state. The due date's done state
            // decides done. A pending task forces actionable and not done. A done, recently
            // updated last task marks the wob done.
            if ((this.Type == WobType.Card || this.Type == WobType.List) && this.DueDateItem != WobPlanItem.Null)
            {
                if (!this.IsActionable)
                    this.SetActionable(true);
                if (this.DueDateItem.IsDone)
                {
                    if (!this.IsDone)
                        this.SetDone(true);
                }
                else if (this.IsDone)
                {
                    this.SetDone(false);
                }
            }
            else if ((this.Type == WobType.Card || this.Type == WobType.List) && this.NextTaskItem != WobPlanItem.Null)
            {
                if (!this.IsActionable)
                    this.SetActionable(true);
                if (this.IsDone)
                    this.SetDone(false);
            }
            else if ((this.Type == WobType.Card || this.Type == WobType.List) && this.LastTaskItem != WobPlanItem.Null
                && this.IsActionable && this.LastTaskItem.IsRecentlyUpdated
                && this.LastTaskItem.IsDone && !this.IsDone)
            {
                // MarkIdeaDone
                this.SetDone(true);
            }


            // Request awareness for changes in time of toast and other onFocus minder/user displays
            this.TrackAttentionNeedOnTimeChange = false;
            if (this.NextTaskItem != WobPlanItem.Null && !this.NextTaskItem.IsDone && this.NextTaskItem.IsToday)
            {
                this.EvaluateAttentionNeedOnTimeChanged();
                this.TrackAttentionNeedOnTimeChange = true;
            }
            else if (this.NextTaskItem == WobPlanItem.Null && this.DueDateItem != WobPlanItem.Null && this.DueDateItem.Status <= WorkPlanItemStatus.Due)
            {
                markModified = true;
                this.DueDateItem.ReminderTime = MCalendar.Now;
            }
            if (markModified)
                AppCore.MemStore.FlagWobForViewUpdate((WorkObject)this);
        }

        /// <summary>
        /// Returns all work plan items for this Wob as a list
        /// </summary>
        /// <returns></returns>
        public List<WobPlanItem> GetWorkPlanItems()
        {
            // Returns the live list. The next ComputePlanAttributes call replaces WorkPlan, so a
            // list returned earlier stops reflecting later changes.
            return this.WorkPlan;
        }
        public List<WobPlanItem> GetFutureTaskTimes()
        {
            // Selects by IsInactive rather than the IsDone/IsTodayOrFuture test used in
            // ComputePlanAttributes, so the result can differ from FutureTaskTimesCount.
            return this.WorkPlan.FindAll(wpi => wpi.Type == WorkPlanItemType.TaskTime && !wpi.IsInactive && wpi.State != WorkPlanItemState.Deleted);
        }
        public List<WobPlanItem> GetPastTaskTimes()
        {
            return this.WorkPlan.FindAll(wpi => wpi.Type == WorkPlanItemType.TaskTime && wpi.IsInactive && wpi.State != WorkPlanItemState.Deleted);
        }
        #endregion // Private Methods
    }
}
