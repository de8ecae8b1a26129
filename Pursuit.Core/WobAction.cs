/*
 * Callback that takes one WorkObject and returns a bool.
 */
namespace Pursuit.Core
{
    public delegate bool WobAction(WorkObject wob);
}
