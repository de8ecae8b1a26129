/*
 * Same shape as WobAction: one WorkObject in, a bool out.
 */
namespace Pursuit.Core
{
    public delegate bool WobSelectionTest(WorkObject wob);
}
