/*
 * Possible drag and drop results, such as inserting before or into, or setting dates and times.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public enum DragDropOutcome
    {
        None,
        NoOutcome,
        InsertBefore,
        InsertInto,
        SetDueDate,
        ChangeDueDate,
        SetActTime,
        ChangeActTime
    }
}
