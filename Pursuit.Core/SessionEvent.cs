using Pursuit.Common;

namespace Pursuit.Core
{
    /// <summary>
    /// Values follow declaration order, so inserting a member renumbers every member after it.
    /// </summary>
    public enum SessionEvent
    {
        AccountSetupRequired,   // Let the frontend decide how to set up the account, eg if this is the first time the app has launced
        AccountSetupComplete,   // i.e., Logged In Properly

        FinishedLoadingData,
        CurrentDateChanged,
        WobsChanged,
        AssortmentsChanged,

        AutoFlush,
        CloudLinkStatusChanged,
        AlertsChanged
    }
}
