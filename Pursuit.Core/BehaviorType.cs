/*
 * Enumerates behavior kinds, from NewInstall to UserSummonedAbout, with fixed values 0 through 4.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public enum BehaviorType
    {
        NewInstall = 0,
        ApplicationUpgrade = 1,
        BackgroundMaintenance = 2,
        UserSummonedHelp = 3,
        UserSummonedAbout = 4
    }
}
