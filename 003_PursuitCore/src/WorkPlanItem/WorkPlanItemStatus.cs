namespace Pursuit.Core
{
    public enum WorkPlanItemStatus
    {
        Overdue, Due, Upcoming, ScheduleMissed, ScheduleUpcoming, PlanMissed, PlanOngoing, PlanUpcoming, Next, Future, SomedayMaybe, None
    }
}
