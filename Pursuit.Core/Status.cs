/*
 * Statuses numbered in order, from NoPlan (0) through Abandoned (6).
 */
namespace Pursuit.Core
{
    public enum Status
    {
        NoPlan, Archived, NotStarted, Pursuing, Paused, Accomplished, Abandoned
    }
}
