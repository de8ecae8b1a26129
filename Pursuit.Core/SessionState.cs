using Pursuit.Common;

namespace Pursuit.Core
{
    /// <summary>
    /// Explicit values, increasing in the order the session moves through them.
    /// </summary>
    public enum SessionState
    {
        Launching = 0,          // RootWob == null
        Loading = 1,            // RootWob != null
        Active = 2
    }
}
