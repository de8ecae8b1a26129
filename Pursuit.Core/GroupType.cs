using Pursuit.Common;

namespace Pursuit.Core
{
    /// <summary>
    /// None is 0, so an unset GroupType gives one group per item, with no sort.
    /// </summary>
    public enum GroupType
    {
        None,                    // No sort, one group for each item

        Default,                 // No sort, a single group -- can be used as a default in a dashboard

        FetchSpecifies,          // How the Container is being sorted
        Dates,                   // How Wobs are sorted by date
        Stages,                  // How Wobs are sorted by WorkPlanStatus
        ContainerHierarchy,
        Tags
    }
}
