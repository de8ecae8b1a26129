/*
 * Enumerates item display styles; the explicit 5 and 10 leave 4 and 9 unused, and the members
 * after each count up from it.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public enum AssortmentItemStyle
    {
        Card,
        TitleCard,
        Section,
        DrawerItem,
        CalendarItem = 5,
        BigPictureQuest,           // Also used for Projects
        BigPictureGoal,
        BigPicturePlanItem,
        ProjectDrawerQuest = 10,
        ProjectDrawerGoal,
        ProjectDrawerItem
    }
}
