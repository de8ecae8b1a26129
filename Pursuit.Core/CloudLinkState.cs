/*
 * Cloud link states, from Unknown through logged in, syncing and error states, valued 0 to 5.
 */
namespace Pursuit.Core
{
    public enum CloudLinkState
    {
        Unknown = 0,
        LoggedOut = 1,
        LoggedIn = 2,
        SyncInProgress = 3,
        NetworkError = 4,
        AccountError = 5
    }
}
