/*
 * Statuses ordered Overdue (0) to None (12); alias names mark range limits.
 */
namespace Pursuit.Core
{
    public enum WorkPlanItemStatus
    {
        Overdue, Due, Upcoming, ScheduleMissed, ScheduleUpcoming, PlanMissed, PlanOngoing, Completed, PlanUpcoming, Next, Future, SomedayMaybe, None,
        /// <summary>
        /// Done and DoneMin equal Completed (7), ActiveMin is 0, PausedMax is 11.
        /// </summary>
        DoneMin = Completed, Done = Completed, ActiveMin = Overdue, PausedMax = SomedayMaybe
    }
}
