/*
 * Default (0) is the value a new field holds; Weeks is 1.
 */
namespace Pursuit.Core
{
    public enum WorkPlanItemPlanType
    {
        Default, Weeks
    }
}
