/*
 * Four item types, numbered PlanPeriod (0) through JournalEntry (3).
 */
namespace Pursuit.Core
{
    public enum WorkPlanItemType
    {
        PlanPeriod, TaskTime, DueDate, JournalEntry
    }
}
