/*
 * Contract for a UI manager that is sent SessionEvent notifications through OnSessionEvent.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public interface IUIManager
    {
        void OnSessionEvent(SessionEvent sessionEvent);
    }
}
