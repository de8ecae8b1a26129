/*
 * Span kinds: a single slot, or the start, middle or end of an hour or day range, numbered 0 to 6.
 */
namespace Pursuit.Core
{
    public enum SpanType
    {
        OneSlot,
        StartHour,
        ThroughHour,
        EndHour,
        FirstDay,
        ThroughDay,
        LastDay
    }
}
