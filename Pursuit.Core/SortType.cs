using System;
using Pursuit.Common;

namespace Pursuit.Core
{
    /// <summary>
    /// Values follow declaration order. FetchSpecifies is 0, so it is the unset value. Default and
    /// AssortmentSpecific sit last and are renumbered by any insertion above them.
    /// </summary>
    public enum SortType
    {
        FetchSpecifies,          // How the Container is being sorted

        Manual,

        DateTime,

        Reminders,               // Important and not yet due, Due Today and not yet done, Due and Not Done, Upcoming Due
        Timeline,                // due date: (last if null), start date:  text

        Stage,                   // How Wobs are sorted by WorkPlanStatus
        Tag,
        Created,
        Updated,
        Completed,
        Title,

        Default,

        AssortmentSpecific
    }
}
