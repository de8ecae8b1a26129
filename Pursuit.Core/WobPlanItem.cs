/*
 * Models one scheduling entry attached to a work object: a due date, a timed task, a planning
 * period or a journal entry. All four kinds share a single Date and an overloaded Duration field
 * whose meaning depends on Type. Public setters check Type, change fields, then call
 * UpdateAttributes to recompute Status against MCalendar.Today and OnChange to mark unsaved
 * changes and notify the owning WobPlan. A State field tracks the persistence lifecycle (Ghost,
 * AddToNode, New, Available, Deleted), driven by OnAdded, SetWob, ConfirmEpisodeFlushedToDB and
 * OnRemoved. Flush and UpdateFromDB convert to and from the LocalWobPlanItem record, translating
 * Date between local time and UTC.
 */
using Pursuit.Core.LocalDBSchema;
using System;
using System.Collections.Generic;

namespace Pursuit.Core
{
  public class WobPlanItem
  {
    /// <summary>
    /// User-facing placeholders that DisplayValueString shows when a date, task time or plan has
    /// not been chosen, plus the labels for the three plan sentinels.
    /// </summary>
    public const string StringPlanPeriodNotSet = "Set a Plan";
    public const string StringDueDateNotSet = "Set Due Date";
    public const string StringTaskTimeNotSet = "Add Task Time";
    public const string StringTaskAnytime = "Anytime";
    public const string StringPlanNextAction = "To Do Next";
    public const string StringPlanDeferred = "Someday / May Be";
    public const string StringPlanNoAction = "No Action Required";
    /// <summary>
    /// Sentinel Duration values for a PlanPeriod item that has no real date range. They sit at the
    /// top of the int range so no real day count reaches them, and SetPlanPeriod relies on all
    /// three being at least PlanNoAction.
    /// </summary>
    private const int PlanNext = int.MaxValue;
    private const int PlanDeferred = int.MaxValue - 1;
    private const int PlanNoAction = int.MaxValue - 2;
    /// <summary>
    /// Group labels returned by GetStatusLabel; several statuses share one label.
    /// </summary>
    public const string StringOverdue = "Overdue";
    public const string StringDue = "Due";
    public const string StringUpcoming = "Upcoming";
    public const string StringPlanned = "Scheduled / Planned";
    public const string StringNext = "Next";
    public const string StringLater = "Later";
    public const string StringNone = "No Action";

    /// <summary>
    /// Shared placeholder instances in Ghost state with Date at EndOfTime. Being static readonly
    /// references, any change made through a setter is seen by every user of the same instance.
    /// </summary>
    public static readonly WobPlanItem Null = new WobPlanItem(WorkPlanItemType.TaskTime, false);
    public static readonly WobPlanItem NullJournalEntry = new WobPlanItem(WorkPlanItemType.JournalEntry, false);


    public WobPlan Wob { get; private set; }
    public long ID { get; private set; }
    public WorkPlanItemState State { get; private set; }

    public WorkPlanItemType Type { get; private set; }

    private DateTime _Date;
    /// <summary>
    /// Meaning depends on Type: task length in minutes for TaskTime, length in days or one of the
    /// Plan sentinels for PlanPeriod, and a JournalItemEffectiveness value for JournalEntry.
    /// </summary>
    private int Duration;
    /// <summary>
    /// The setter keeps only the date part, so any time of day passed to a Date assignment is
    /// dropped.
    /// </summary>
    public DateTime Date { get { return this._Date; } private set { this._Date = value.Date; } }

    public bool UnsavedChanges { get; private set; }
    /// <summary>
    /// Set by OnChange and cleared by OnCurrentDateChanged; while it is set, IsInactive reports
    /// false even for past items.
    /// </summary>
    public bool IsRecentlyUpdated { get; internal set; }

    /// <summary>
    /// While true, OnChange returns at once. Batch updates set it so that several field changes
    /// raise at most one notification at the end.
    /// </summary>
    private bool IgnoreOnChangeEvent = false;

    /// <summary> Reminders </summary>
    public bool IsReminderTimeSet { get { return ReminderTime != null; } }
    /// <summary>
    /// Null means no reminder; the snooze and dismiss methods act only when it already has a value.
    /// </summary>
    public DateTime? ReminderTime { get; internal set; }


    public bool IsDone { get; private set; }
    public WorkPlanItemStatus Status { get; private set; }

    public bool IsPast { get { return Date < MCalendar.Today; } }
    public bool IsTodayOrPast { get { return Date <= MCalendar.Today; } }
    public bool IsTodayOrFuture { get { return Date >= MCalendar.Today; } }
    public bool IsToday { get { return Date == MCalendar.Today; } }
    public bool IsTomorrow { get { return Date == MCalendar.Tomorrow; } }
    /// <summary>
    /// Strictly after tomorrow, so an item dated tomorrow is neither IsToday nor IsFuture.
    /// </summary>
    public bool IsFuture { get { return Date > MCalendar.Tomorrow; } }
    /// <summary>
    /// An item dated before today, or a completed due date, counts as inactive unless it changed
    /// since the last OnCurrentDateChanged call.
    /// </summary>
    public bool IsInactive { get { return ((this.Date < MCalendar.Today || (Type == WorkPlanItemType.DueDate && IsDone)) && !IsRecentlyUpdated); } }

    /// <summary>
    /// EndOfTime marks an unset date (the constructor and OnRemoved both assign it), so it maps to
    /// null here; TaskDate follows the same rule.
    /// </summary>
    public DateTime? DueDate { get { return (Type == WorkPlanItemType.DueDate && !Date.Equals(MCalendar.EndOfTime) ? Date : (DateTime?)null); } }

    public DateTime? TaskDate { get { return (Type == WorkPlanItemType.TaskTime && !Date.Equals(MCalendar.EndOfTime) ? Date : (DateTime?)null); } }

    public int TaskDurationMinutes { get { return Duration; } }
    /// <summary>
    /// Builds a new list on every read; its entries are exactly the strings
    /// TaskDurationMinutesPickListValue accepts and returns.
    /// </summary>
    public static List<string> TaskDurationMinutesPicklist
    {
      get
      {
        return new List<string>()
        {
          "15m",
          "30m",
          "45m",
          "1h",
          "1h 30m",
          "2h",
          "2h 30m",
          "3h",
          "3h 30m",
          "4h",
          "4h 30m",
          "5h",
          "5h 30m",
          "6h",
          "6h 30m",
          "7h",
          "7h 30m",
          "8h"
        };
      }
    }

    public string TaskDurationMinutesPickListValue
    {
      get
      {
        // Durations not in this table, such as the 5 or 10 minutes set by
        // IncreaseEstimatedMinutes, yield an empty string.
        switch (Duration)
        {
          case 15:
            return "15m";
          case 30:
            return "30m";
          case 45:
            return "45m";
          case 60:
            return "1h";
          case 90:
            return "1h 30m";
          case 120:
            return "2h";
          case 150:
            return "2h 30m";
          case 180:
            return "3h";
          case 210:
            return "3h 30m";
          case 240:
            return "4h";
          case 270:
            return "4h 30m";
          case 300:
            return "5h";
          case 330:
            return "5h 30m";
          case 360:
            return "6h";
          case 390:
            return "6h 30m";
          case 420:
            return "7h";
          case 450:
            return "7h 30m";
          case 480:
            return "8h";
          default:
            return "";
        }
      }
      set
      {
        int minutes;
        // Any string not in the table becomes 0 minutes.
        switch (value)
        {
          case "15m":
            minutes = 15;
            break;
          case "30m":
            minutes = 30;
            break;
          case "45m":
            minutes = 45;
            break;
          case "1h":
            minutes = 60;
            break;
          case "1h 30m":
            minutes = 90;
            break;
          case "2h":
            minutes = 120;
            break;
          case "2h 30m":
            minutes = 150;
            break;
          case "3h":
            minutes = 180;
            break;
          case "3h 30m":
            minutes = 210;
            break;
          case "4h":
            minutes = 240;
            break;
          case "4h 30m":
            minutes = 270;
            break;
          case "5h":
            minutes = 300;
            break;
          case "5h 30m":
            minutes = 330;
            break;
          case "6h":
            minutes = 360;
            break;
          case "6h 30m":
            minutes = 390;
            break;
          case "7h":
            minutes = 420;
            break;
          case "7h 30m":
            minutes = 450;
            break;
          case "8h":
            minutes = 480;
            break;
          default:
            minutes = 0;
            break;
        }
        // Goes through SetTaskDuration, so assigning on a non-TaskTime item throws and a real
        // change raises OnChange.
        SetTaskDuration(minutes);
      }
    }

    /// <summary>
    /// Example: TaskStartMinute 570 gives 9 hours 30 minutes.
    /// </summary>
    public TimeSpan TaskStartTime { get { return new TimeSpan(TaskStartMinute / 60, TaskStartMinute % 60, 0); } }
    public int TaskStartMinute { get; private set; }
    public int TaskStartHHMM
    {
      // Encodes minutes after midnight as clock digits: 570 becomes 9*100 + 30 = 930.
      get { return (TaskStartMinute / 60 * 100) + (TaskStartMinute % 60); }
      // Reverse conversion, used when loading the stored TimeHHMM: 930 becomes 9*60 + 30 = 570.
      private set { this.TaskStartMinute = (value / 100 * 60) + (value % 100); }
    }
    /// <summary>
    /// Not wrapped at midnight: a start of 1380 with a 120-minute duration gives 1500.
    /// </summary>
    public int TaskEndMinute { get { return TaskStartMinute + Duration; } }


    public WorkPlanItemPlanType PlanType { get; private set; }
    /// <summary>
    /// These three test only Duration; IsPlanSet alone also checks that the item is a PlanPeriod.
    /// </summary>
    public bool IsPlanNext { get { return this.Duration == PlanNext; } }
    public bool IsPlanDeferred { get { return this.Duration == PlanDeferred; } }
    public bool IsPlanNoAction { get { return this.Duration == PlanNoAction; } }
    public bool IsPlanSet { get { return Type == WorkPlanItemType.PlanPeriod && Duration != PlanNext && Duration != PlanDeferred && Duration != PlanNoAction; } }

    /// <summary>
    /// BeginingOfTime stands for an open start, which SetPlanStartDate(null) stores, so it reads as
    /// null here.
    /// </summary>
    public DateTime? PlanStartDate { get { return (IsPlanSet && !Date.Equals(MCalendar.BeginingOfTime) ? Date : (DateTime?)null); } }
    public int PlanDurationDays { get { return Duration; } }
    /// <summary>
    /// IsPlanSet is tested first, so AddDays never runs with a sentinel near int.MaxValue, which
    /// would fall outside DateTime's range. An end landing on EndOfTime reads as an open end.
    /// </summary>
    public DateTime? PlanEndDate { get { return (IsPlanSet && !Date.AddDays(Duration).Equals(MCalendar.EndOfTime) ? Date.AddDays(Duration) : (DateTime?)null); } }

    /// <summary>
    /// Overlap test between the plan range and the given range, treating a null end as unbounded. A
    /// plan from day 5 to day 12 overlaps a query from day 10 to day 20 because 5 &lt;= 20 and 12
    /// &gt;= 10. A plan with both ends open returns false.
    /// </summary>
    public bool IsPlanDuring(DateTime fromDate, DateTime toDate)
    {
      DateTime? startDate = PlanStartDate;
      DateTime? endDate = PlanEndDate;
      return (startDate != null || endDate != null) && (startDate == null || startDate.Value <= toDate) && (endDate == null || endDate.Value >= fromDate);
    }
    public DateTime JournalEntryDate { get { return Date; } }
    /// <summary>
    /// Duration holds the enum's integer value, written by SetJournalEntry.
    /// </summary>
    public JournalItemEffectiveness JournalEntryEffectiveness { get { return (JournalItemEffectiveness)Duration; } }


    /// <summary>
    /// Every type other than DueDate and TaskTime, including PlanPeriod and JournalEntry, gets the
    /// appointment icon.
    /// </summary>
    public IconID IconId { get { return (Type == WorkPlanItemType.DueDate ? IconID.WorkPlanDueDate : (Type == WorkPlanItemType.TaskTime ? IconID.WorkPlanTaskTime : IconID.WorkPlanAppointment)); } }
    public string DisplayValueString
    {
      get
      {
        // Checks in order: due date, then task time, then everything else as a plan; a task shows
        // its start time and length only when its duration is positive. For a plan, the sentinels
        // are checked first. Weeks mode then names this or next workweek when Date is that week's
        // first day, else a seven-day span from Date to Date+6. The default mode prints both ends,
        // with ∞ for an open end.
        return (Type == WorkPlanItemType.DueDate
          ? (DueDate != null
            ? MCalendar.ToStringUserFriendlyShort(Date)
            : StringDueDateNotSet)
          : (Type == WorkPlanItemType.TaskTime
            ? (TaskDate != null
              ? (MCalendar.ToStringUserFriendlyShort(Date) + (TaskDurationMinutes > 0 ? " " + this.TaskStartTimeString + " " + DurationString : ""))
              : StringTaskTimeNotSet)
            : (IsPlanNext
              ? StringPlanNextAction
              : (IsPlanDeferred
                ? StringPlanDeferred
                : (IsPlanNoAction
                  ? StringPlanNoAction
                  : (this.PlanType == WorkPlanItemPlanType.Weeks
                    ? (Date.Equals(MCalendar.FirstDayOfThisWorkweek)
                      ? "This Week "
                      : (Date.Equals(MCalendar.FirstDayOfNextWorkweek)
                        ? "Next Week "
                        : "Week of " + MCalendar.ToStringShort(Date) + " to " + MCalendar.ToStringShort(Date.AddDays(6))
                      )
                    )
                    : ((PlanStartDate != null ? MCalendar.ToStringShort(PlanStartDate.Value) : "∞") + " to " + (PlanEndDate != null ? MCalendar.ToStringShort(PlanEndDate.Value) : "∞"))
                  )
                )
              )
            )
          )
        );
      }
    }

    public string TaskStartTimeString
    {
      // Twelve-hour clock: 0 gives 12:00 am, 570 gives 9:30 am, 720 gives 12:00 pm and 785 gives
      // 1:05 pm; minutes below 10 get a leading zero.
      get { return ((TaskStartMinute / 60 == 0 ? 12 : TaskStartMinute / 60 <= 12 ? TaskStartMinute / 60 : TaskStartMinute / 60 - 12) + (TaskStartMinute % 60 < 10 ? ":0" : ":") + (TaskStartMinute % 60) + (TaskStartMinute<720 ? " am" : " pm")); }
    }
    public string DateString { get { return MCalendar.ToStringShort(Date); } }

    /// <summary>
    /// Example: 90 gives 1h 30m, 120 gives 2h, and 0 gives an empty string.
    /// </summary>
    public string DurationString { get { return ((Duration / 60 == 0 ? "" : (Duration / 60) + "h") + (Duration % 60 == 0 ? "" : " " + (Duration % 60) + "m")); } }
    public string WeekOf { get { return MCalendar.BeginingOfWeek(Date).ToString("MMM-dd"); } }

    public override string ToString()
    {
      return this.Type.ToString() + " " + DisplayValueString;
    }

    /// <summary>
    /// Creates an unsaved item with Date at EndOfTime, so DueDate and TaskDate read as unset.
    /// Status is not computed here and keeps its default until a setter or OnCurrentDateChanged
    /// runs UpdateAttributes.
    /// </summary>
    public WobPlanItem(WorkPlanItemType type, bool stateIsAddToPlan)
    {
      this.IgnoreOnChangeEvent = true;

      Type = type;

      // An item made to be added is flagged unsaved so it is written on the next save; otherwise
      // it starts as a Ghost that OnAdded can later promote.
      if (stateIsAddToPlan)
      {
        this.State = WorkPlanItemState.AddToNode;
        this.UnsavedChanges = true;
      }
      else
        this.State = WorkPlanItemState.Ghost;

      this.Date = MCalendar.EndOfTime;

      this.IgnoreOnChangeEvent = false;
    }

    public WobPlanItem(LocalWobPlanItem dbWorkPlanItem)
    {
      // ID is taken only here; UpdateFromDB leaves it alone, so a refresh cannot change the item's
      // identity.
      ID = dbWorkPlanItem.ID;
      this.UpdateFromDB(dbWorkPlanItem);
    }

    internal void UpdateFromDB(LocalWobPlanItem dbWobPlanItem)
    {
      // Notifications are suppressed while the stored values are applied, so loading never marks
      // the item unsaved or calls back into its Wob.
      this.IgnoreOnChangeEvent = true;

      Type = dbWobPlanItem.Type;
      State = dbWobPlanItem.State;
      // Stored dates are in UTC. Converting to local time before the Date setter truncates keeps
      // the local calendar day; this is the inverse of the ToUniversalTime call in Flush.
      Date = dbWobPlanItem.Date.ToLocalTime();
      // TimeHHMM holds clock digits; the private setter converts them to TaskStartMinute.
      TaskStartHHMM = dbWobPlanItem.TimeHHMM;
      Duration = dbWobPlanItem.Duration;
      IsDone = dbWobPlanItem.IsDone;

      this.UpdateAttributes();
      this.IgnoreOnChangeEvent = false;
    }


    /// <summary>
    /// Attaching to a node promotes AddToNode to New, and detaching demotes any state to Ghost;
    /// other states are left as they are when attaching.
    /// </summary>
    internal void SetWob(WobPlan node)
    {
      if (node != null && this.State == WorkPlanItemState.AddToNode)
        this.State = WorkPlanItemState.New;
      if (node == null && this.State != WorkPlanItemState.Ghost)
        this.State = WorkPlanItemState.Ghost;

      this.Wob = node;
    }

    /// <summary>
    /// Snapshot for the local database. It reads Wob.ID, so a Wob must be attached first or a
    /// NullReferenceException results. PlanType and ReminderTime are not part of the record.
    /// </summary>
    internal LocalWobPlanItem Flush()
    {
      return new LocalWobPlanItem()
      {
        WorkPlanItem = this,
        ID = this.ID,
        WobID = this.Wob.ID,
        Type = this.Type,
        State = this.State,
        Date = Date.ToUniversalTime(),
        TimeHHMM = TaskStartHHMM,
        Duration = Duration,
        IsDone = IsDone
      };
    }


    /// <summary>
    /// Only the first save, where this item has no ID and the record has received one, adopts the
    /// ID and moves New to Available; every call clears UnsavedChanges.
    /// </summary>
    internal void ConfirmEpisodeFlushedToDB(LocalWobPlanItem dbWorkPlanItem)
    {
      if (this.ID == 0 && dbWorkPlanItem.ID != 0)
      {
        this.ID = dbWorkPlanItem.ID;
        if (this.State == WorkPlanItemState.New)
          this.State = WorkPlanItemState.Available;
      }
      this.UnsavedChanges = false;
    }


    /// <summary>
    /// The sentinel setters park the plan at EndOfTime, which SetPlanPeriod permits only for
    /// durations at or above PlanNoAction.
    /// </summary>
    public void SetPlanNext()
    {
      SetPlanPeriod(MCalendar.EndOfTime, PlanNext);
    }
    public void SetPlanDeferred()
    {
      SetPlanPeriod(MCalendar.EndOfTime, PlanDeferred);
    }
    public void SetPlanNoAction()
    {
      SetPlanPeriod(MCalendar.EndOfTime, PlanNoAction);
    }
    public void SetPlanPeriodWeek(DateTime startDate)
    {
      SetPlanPeriod(startDate, 7);
    }
    /// <summary>
    /// Keeps the current end while moving the start: with an end of day 20 and a new start of day
    /// 13, days becomes 7. A null start is stored as BeginingOfTime, and a missing end counts as
    /// EndOfTime.
    /// </summary>
    public void SetPlanStartDate(DateTime? startDate)
    {
      DateTime beginTime = startDate ?? MCalendar.BeginingOfTime;
      DateTime endTime = PlanEndDate ?? MCalendar.EndOfTime;
      int days = endTime.Subtract(beginTime).Days;
      SetPlanPeriod(startDate, days);
    }
    public void SetPlanEndDate(DateTime? endDate)
    {
      DateTime endTime = endDate ?? MCalendar.EndOfTime;
      // Days are measured from the stored Date, which is BeginingOfTime when the start is open; a
      // null end measures to EndOfTime.
      SetPlanPeriod(PlanStartDate, endTime.Subtract(Date).Days);
    }
    public void SetPlan(DateTime startDate, DateTime endDate)
    {
      SetPlanPeriod(startDate, endDate.Subtract(startDate).Days);
    }
    /// <summary>
    /// Shared by every plan setter. It throws unless Type is PlanPeriod, and it refreshes Status
    /// and raises OnChange only when Date or Duration really changes.
    /// </summary>
    private void SetPlanPeriod(DateTime? startDate, int durationInDays)
    {
      if (Type != WorkPlanItemType.PlanPeriod) throw new Exception("SetPlanPeriod() not applicable for Type: " + Type);
      bool isChanged = false;

      // An EndOfTime start is accepted only with a sentinel duration, since all three sentinels
      // are at least PlanNoAction.
      if (startDate.Equals(MCalendar.EndOfTime) && durationInDays < PlanNoAction) throw new Exception("Plan Period Start Date cannot be EndOfTime!");
      DateTime beginTime = startDate ?? MCalendar.BeginingOfTime;
      if (!Date.Equals(beginTime))
      {
        Date = beginTime;
        isChanged = true;
      }
      if (Duration != durationInDays)
      {
        Duration = durationInDays;
        isChanged = true;
      }
      if(isChanged)
      {
        this.UpdateAttributes();
        this.OnChange();
      }
    }
    /// <summary>
    /// Changes only how a plan is displayed and how Increase and Decrease step it. It refreshes
    /// Status but raises no OnChange, so UnsavedChanges is left as it was.
    /// </summary>
    public void SetPlanType(WorkPlanItemPlanType displayBehavior)
    {
      if (PlanType != displayBehavior)
      {
        PlanType = displayBehavior;
        this.UpdateAttributes();
      }
    }



    public void SetDueDate(DateTime dueDate)
    {
      if (Type != WorkPlanItemType.DueDate) throw new Exception("SetDueDate() not applicable for Type: " + Type);

      if(!Date.Equals(dueDate))
      {
        Date = dueDate;
        this.UpdateAttributes();
        this.OnChange();
      }
    }

    /// <summary>
    /// Suppresses the three setters' individual notifications and raises a single OnChange at the
    /// end, even when nothing differed. Each setter still throws for a non-TaskTime item.
    /// </summary>
    public void SetTaskDateTimeDuration(DateTime taskDate, int startMinute, int durationMinutes)
    {
      this.IgnoreOnChangeEvent = true;

      SetTaskDate(taskDate);
      SetTaskStartMinute(startMinute);
      SetTaskDuration(durationMinutes);

      this.IgnoreOnChangeEvent = false;

      this.OnChange();
    }

    public void SetTaskDate(DateTime taskTimeDate)
    {
      if (Type != WorkPlanItemType.TaskTime) throw new Exception("SeTaskDate() not applicable for Type: " + Type);

      if (!Date.Equals(taskTimeDate))
      {
        Date = taskTimeDate;
        this.UpdateAttributes();
        this.OnChange();
      }
    }

    /// <summary>
    /// Takes clock digits: 1345 becomes 13*60 + 45 = 825 minutes.
    /// </summary>
    public void SetTaskStartClockTime(int startClock)
    {
      SetTaskStartMinute(((startClock / 100) * 60) + (startClock % 100));
    }
    public void SetTaskStartMinute(int startMinute)
    {
      if (this.Type != WorkPlanItemType.TaskTime)
        throw new Exception("SetTaskStartMinute() not applicable for Type: " + this.Type);
      // Accepts 0 through 1440 inclusive.
      if (startMinute < 0 || startMinute > 60 * 24)
        throw new Exception("SetTaskStartMinute() value for Start Minute is out of range: " + startMinute);

      if (TaskStartMinute != startMinute)
      {
        TaskStartMinute = startMinute;
        this.UpdateAttributes();
        this.OnChange();
      }
    }

    public void SetTaskDuration(int durationMinutes)
    {
      if (Type != WorkPlanItemType.TaskTime) throw new Exception("SetTaskDuration() not applicable for Type: " + Type);
      // Zero is allowed and means no duration; DisplayValueString then omits the start time and
      // length.
      if (durationMinutes < 0) throw new Exception("Task Time Duration must be a positive integer");

      if (Duration != durationMinutes)
      {
        Duration = durationMinutes;
        this.UpdateAttributes();
        this.OnChange();
      }
    }


    public void SetJournalEntryDate(DateTime journalEntryDate)
    {
      if (Type != WorkPlanItemType.JournalEntry) throw new Exception("SetJournalDate() not applicable for Type: " + Type);

      if (!Date.Equals(journalEntryDate))
      {
        Date = journalEntryDate;
        this.UpdateAttributes();
        this.OnChange();
      }
    }

    public void SetJournalEntry(JournalItemEffectiveness effectiveness)
    {
      if (Type != WorkPlanItemType.JournalEntry) throw new Exception("SetJournalEntry() not applicable for Type: " + Type);

      if (Duration != (int)effectiveness)
      {
        Duration = (int)effectiveness;
        this.UpdateAttributes();
        this.OnChange();
      }
    }

    /// <summary>
    /// Copies Type, PlanType, Date, start minute, Duration and the done flag, but not ID, State,
    /// Wob or ReminderTime. Notifications are suppressed during the copy, including the one from
    /// SetDone. One OnChange is raised at the end if any copied field differed; a PlanType
    /// difference alone does not count.
    /// </summary>
    public void Copy(WobPlanItem value)
    {
      this.IgnoreOnChangeEvent = true;

      bool isChanged = false;

      if (Type != value.Type)
      {
        Type = value.Type;
        isChanged = true;
      }
      if (PlanType != value.PlanType)
      {
        PlanType = value.PlanType;
      }

      if (!Date.Equals(value.Date))
      {
        Date = value.Date;
        isChanged = true;
      }
      if (TaskStartMinute != value.TaskStartMinute)
      {
        TaskStartMinute = value.TaskStartMinute;
        isChanged = true;
      }
      if (Duration != value.Duration)
      {
        Duration = value.Duration;
        isChanged = true;
      }
      if (IsDone != value.IsDone)
      {
        this.SetDone(value.IsDone);
        isChanged = true;
      }
      this.IgnoreOnChangeEvent = false;


      if (isChanged)
      {
        this.UpdateAttributes();
        this.OnChange();
      }

    }


    /// <summary>
    /// Unlike SetDone, it always raises OnChange, since the flag always flips.
    /// </summary>
    public void ToggleDone()
    {
      IsDone = !IsDone;
      this.UpdateAttributes();
      this.OnChange();
    }
    internal void SetDone(bool isDone)
    {
      if (IsDone != isDone)
      {
        IsDone = isDone;
        this.UpdateAttributes();
        this.OnChange();
      }
    }

    /// <summary>
    /// Moves the reminder to now plus the given minutes, then asks the memory store to refresh the
    /// owning work object's view and alerts; the cast expects Wob to be a WorkObject.
    /// </summary>
    public void SnoozeReminder(int minutes)
    {
      if (this.IsReminderTimeSet)
      {
        this.ReminderTime = MCalendar.Now.AddMinutes(minutes);
        AppCore.MemStore.FlagWobForViewUpdate((WorkObject)this.Wob);
        AppCore.MemStore.OnAlertsChanged();
      }
    }
    public void DismissReminder()
    {
      if (this.IsReminderTimeSet)
      {
        //We can't set to 0 as then it is null, so we set it to next day so the item stays filtered til them.
        this.ReminderTime = MCalendar.Now.AddDays(1);
        AppCore.MemStore.FlagWobForViewUpdate((WorkObject)this.Wob);
        AppCore.MemStore.OnAlertsChanged();
      }
    }

    /// <summary>
    /// Ghost becomes AddToNode and Deleted becomes Available; any other state throws.
    /// </summary>
    internal void OnAdded()
    {
      if (this.State == WorkPlanItemState.Ghost)
        this.State = WorkPlanItemState.AddToNode;
      else if (this.State == WorkPlanItemState.Deleted)
        this.State = WorkPlanItemState.Available;
      else
        throw new Exception("Add() operation not applicable for Episode with state " + this.State);

      this.OnChange();
    }

    /// <summary>
    /// Only items in New or Available can be removed; any other state throws before OnChange runs.
    /// </summary>
    public void OnRemoved()
    {
      if (this.State == WorkPlanItemState.Available || this.State == WorkPlanItemState.New)
      {
        this.Date = MCalendar.EndOfTime; //so it gets updated on UI in real time
        this.State = WorkPlanItemState.Deleted;
      }
      else
        throw new Exception("Remove() operation not applicable for Episode with state " + this.State);

      this.OnChange();
    }


    /// <summary>
    /// Steps along a fixed ladder: 0, 5, 10, 15, 30, 45, 60, then half hours up to 240, then whole
    /// hours up to a cap of 480. A value not on the ladder rounds up to the next whole hour: 100
    /// becomes 100 - 40 + 60 = 120. OnChange is called once more after the switch, even at the cap.
    /// </summary>
    public void IncreaseEstimatedMinutes()
    {
      switch (Duration)
      {
        case 0:
          SetTaskDuration(5);
          break;
        case 5:
          SetTaskDuration(10);
          break;
        case 10:
          SetTaskDuration(15);
          break;
        case 15:
          SetTaskDuration(30);
          break;
        case 30:
          SetTaskDuration(45);
          break;
        case 45:
          SetTaskDuration(60);
          break;
        case 60:
          SetTaskDuration(90);
          break;
        case 90:
          SetTaskDuration(120);
          break;
        case 120:
          SetTaskDuration(150);
          break;
        case 150:
          SetTaskDuration(180);
          break;
        case 180:
          SetTaskDuration(210);
          break;
        case 210:
          SetTaskDuration(240);
          break;
        case 240:
          SetTaskDuration(300);
          break;
        case 300:
          SetTaskDuration(360);
          break;
        case 360:
          SetTaskDuration(420);
          break;
        case 420:
          SetTaskDuration(480);
          break;
        case 480:
          break;

        default:
          SetTaskDuration(Duration - (Duration % 60) + 60);
          break;
      }

      this.OnChange();
    }
    /// <summary>
    /// Mirrors the ladder downward and stops at 0. A value not on the ladder drops to the whole
    /// hour below it, or one hour less when it is already a whole hour: 100 becomes 60 and 540
    /// becomes 480.
    /// </summary>
    public void DecreaseEstimatedMinutes()
    {
      switch (Duration)
      {
        case 5:
          SetTaskDuration(0);
          break;
        case 10:
          SetTaskDuration(5);
          break;
        case 15:
          SetTaskDuration(10);
          break;
        case 30:
          SetTaskDuration(15);
          break;
        case 45:
          SetTaskDuration(30);
          break;
        case 60:
          SetTaskDuration(45);
          break;
        case 90:
          SetTaskDuration(60);
          break;
        case 120:
          SetTaskDuration(90);
          break;
        case 150:
          SetTaskDuration(120);
          break;
        case 180:
          SetTaskDuration(150);
          break;
        case 210:
          SetTaskDuration(180);
          break;
        case 240:
          SetTaskDuration(210);
          break;
        case 300:
          SetTaskDuration(240);
          break;
        case 360:
          SetTaskDuration(300);
          break;
        case 420:
          SetTaskDuration(360);
          break;
        case 480:
          SetTaskDuration(420);
          break;

        case 0:
          break;

        default:
          SetTaskDuration(Duration % 60 == 0 ? Duration - 60 : Duration - (Duration % 60));
          break;
      }

      this.OnChange();
    }


    /// <summary>
    /// Moves the date later; dates before today are left alone. Default mode adds one day. Weeks
    /// mode jumps to the next calendar milestone, from tomorrow through the end of next weekend,
    /// and stays put beyond that. Status and OnChange run whether or not the date moved.
    /// </summary>
    public void Increase()
    {
      if (this.Date < MCalendar.Today)
        return;


      switch (PlanType)
      {
        case WorkPlanItemPlanType.Default:
          Date = Date.AddDays(1);
          break;
        case WorkPlanItemPlanType.Weeks:
          // NextWorkday is a stop only when it falls after this weekend; otherwise the chain goes
          // on to next workweek's last day.
          if (this.Date < MCalendar.Today)
            this.Date = MCalendar.Today;
          else if (this.Date < MCalendar.Tomorrow)
            this.Date = MCalendar.Tomorrow;
          else if (this.Date < MCalendar.DayAfter)
            this.Date = MCalendar.DayAfter;
          else if (this.Date < MCalendar.LastDayOfThisWorkweek)
            this.Date = MCalendar.LastDayOfThisWorkweek;
          else if (this.Date < MCalendar.LastDayOfThisWeekend)
            this.Date = MCalendar.LastDayOfThisWeekend;
          else if (this.Date < MCalendar.NextWorkday && MCalendar.NextWorkday > MCalendar.LastDayOfThisWeekend)
            this.Date = MCalendar.NextWorkday;
          else if (this.Date < MCalendar.LastDayOfNextWorkweek)
            this.Date = MCalendar.LastDayOfNextWorkweek;
          else if (this.Date < MCalendar.LastDayOfNextWeekend)
            this.Date = MCalendar.LastDayOfNextWeekend;
          // else do nothing
          break;
      }
      this.UpdateAttributes();
      this.OnChange();
    }

    /// <summary>
    /// Moves the date earlier but never before today, returning at once for today or earlier. Weeks
    /// mode walks back through the same milestones as Increase, ending at today.
    /// </summary>
    public void Decrease()
    {
      if (this.Date <= MCalendar.Today)
        return;

      switch (PlanType)
      {
        case WorkPlanItemPlanType.Default:
          Date = Date.AddDays(-1);
          break;
        case WorkPlanItemPlanType.Weeks:
          // This workweek's last day is a stop only when it lies after the day after tomorrow;
          // otherwise DayAfter is the next stop.
          if (this.Date > MCalendar.LastDayOfNextWeekend)
            this.Date = MCalendar.LastDayOfNextWeekend;
          else if (this.Date > MCalendar.LastDayOfNextWorkweek)
            this.Date = MCalendar.LastDayOfNextWorkweek;
          else if (this.Date > MCalendar.NextWorkday)
            this.Date = MCalendar.NextWorkday;
          else if (this.Date > MCalendar.LastDayOfThisWeekend)
            this.Date = MCalendar.LastDayOfThisWeekend;
          else if (this.Date > MCalendar.LastDayOfThisWorkweek && MCalendar.LastDayOfThisWorkweek > MCalendar.DayAfter)
            this.Date = MCalendar.LastDayOfThisWorkweek;
          else if (this.Date > MCalendar.DayAfter)
            this.Date = MCalendar.DayAfter;
          else if (this.Date > MCalendar.Tomorrow)
            this.Date = MCalendar.Tomorrow;
          else if (this.Date > MCalendar.Today)
            this.Date = MCalendar.Today;
          break;
      }
      this.UpdateAttributes();
      this.OnChange();
    }
    /// <summary>
    /// No Type check and no lower bound; negative values move the date back.
    /// </summary>
    public void MoveDateByDays(int daysToMove)
    {
      this.Date = this.Date.AddDays(daysToMove);
      this.UpdateAttributes();
      this.OnChange();
    }

    /// <summary>
    /// Called when the current day changes. Status depends on Today, so it is recomputed, and the
    /// recently-updated mark is cleared without raising OnChange.
    /// </summary>
    public void OnCurrentDateChanged()
    {
      this.UpdateAttributes();
      this.IsRecentlyUpdated = false;
    }
    /// <summary>
    /// Does not recompute Status, so Status keeps the value derived for the old Type until the next
    /// UpdateAttributes call.
    /// </summary>
    public void SetType(WorkPlanItemType newType)
    {
      this.Type = newType;
      this.OnChange();
    }

    /// <summary>
    /// Moves the start 15 minutes earlier only if it stays at or above 0; unlike
    /// SetTaskStartMinute, it does not check Type.
    /// </summary>
    public void EarlierDoTime()
    {
      if (TaskStartMinute >= 15)
      {
        TaskStartMinute -= 15;
        this.UpdateAttributes();
        this.OnChange();
      }
    }

    public void LaterDoTime()
    {
      // Allows a final start of 1440, matching the upper limit of SetTaskStartMinute.
      if (TaskStartMinute <= 60 * 24 - 15)
      {
        TaskStartMinute += 15;
        this.UpdateAttributes();
        this.OnChange();
      }
    }

    /// <summary>
    /// Derives Status from Type, IsDone and Date compared with MCalendar dates; JournalEntry has no
    /// case, so its Status stays unchanged.
    /// </summary>
    private void UpdateAttributes()
    {
      switch (Type)
      {
        case WorkPlanItemType.DueDate:
          // Due date order: done, then before today is overdue, today or tomorrow is due, before
          // the first day of next workweek is upcoming, and anything later is future.
          Status = IsDone
            ? WorkPlanItemStatus.Completed
            : Date < MCalendar.Today
              ? WorkPlanItemStatus.Overdue
              : Date <= MCalendar.Tomorrow
                ? WorkPlanItemStatus.Due
                : Date < MCalendar.FirstDayOfNextWorkweek
                  ? WorkPlanItemStatus.Upcoming
                  : WorkPlanItemStatus.Future;
          break;
        case WorkPlanItemType.TaskTime:
          // Task time has no due band: anything from today up to the first day of next workweek is
          // ScheduleUpcoming.
          Status = IsDone
            ? WorkPlanItemStatus.Completed
            : Date < MCalendar.Today
              ? WorkPlanItemStatus.ScheduleMissed
              : Date < MCalendar.FirstDayOfNextWorkweek
                ? WorkPlanItemStatus.ScheduleUpcoming
                : WorkPlanItemStatus.Future;
          break;
        case WorkPlanItemType.PlanPeriod:
          // Plan order: NoAction counts as completed, and a plan whose end has passed is missed. A
          // start after today is upcoming or future depending on the next-workweek boundary.
          // Everything else, including an open start, is ongoing.
          Status = IsDone
            ? WorkPlanItemStatus.Completed
            : IsPlanNoAction
              ? WorkPlanItemStatus.Completed
              : IsPlanNext
                ? WorkPlanItemStatus.Next
                : IsPlanDeferred
                  ? WorkPlanItemStatus.SomedayMaybe
                  : PlanEndDate != null && PlanEndDate.Value < MCalendar.Today
                    ? WorkPlanItemStatus.PlanMissed
                    : PlanStartDate != null && PlanStartDate.Value > MCalendar.Today
                      ? PlanStartDate.Value < MCalendar.FirstDayOfNextWorkweek
                        ? WorkPlanItemStatus.PlanUpcoming
                        : WorkPlanItemStatus.Future
                      : WorkPlanItemStatus.PlanOngoing;
          break;
      }
    }



    /// <summary>
    /// Single notification point: marks the item unsaved and recently updated, then tells the
    /// attached Wob, if there is one.
    /// </summary>
    public void OnChange()
    {
      if (this.IgnoreOnChangeEvent)
        return;

      this.UnsavedChanges = true;
      this.IsRecentlyUpdated = true;
      this.Wob?.OnEpisodeChanged(this);
    }

    /// <summary>
    /// Collapses statuses into display groups; an enum value without a case throws.
    /// </summary>
    public static string GetStatusLabel(WorkPlanItemStatus status)
    {
      switch (status)
      {
        case WorkPlanItemStatus.Overdue:
          return StringOverdue;
        case WorkPlanItemStatus.Due:
          return StringDue;
        case WorkPlanItemStatus.Upcoming:
          return StringUpcoming;
        case WorkPlanItemStatus.ScheduleMissed:
        case WorkPlanItemStatus.ScheduleUpcoming:
        case WorkPlanItemStatus.PlanMissed:
        case WorkPlanItemStatus.PlanOngoing:
        case WorkPlanItemStatus.PlanUpcoming:
          return StringPlanned;
        case WorkPlanItemStatus.Next:
          return StringNext;
        case WorkPlanItemStatus.Future:
        case WorkPlanItemStatus.SomedayMaybe:
          return StringLater;
        case WorkPlanItemStatus.Completed:
        case WorkPlanItemStatus.None:
          return StringNone;
        default:
          throw new Exception("Invalid WhenStage for GetWhenStageLabel(): " + (int)status + " \"" + status.ToString() + "\"");
      }
    }
  }
}
