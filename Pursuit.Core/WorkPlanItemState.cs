/*
 * States from Ghost (0) to Purged (5), with AddToNode at 1.
 */
namespace Pursuit.Core
{
    public enum WorkPlanItemState
    {
        Ghost, AddToNode, New, Available, Deleted, Purged
    }
}
