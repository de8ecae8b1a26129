/*
 * States numbered Ghost (0) through Purged (5), with Deleted at 4.
 */
namespace Pursuit.Core
{
    public enum WobState
    {
        Ghost, New, Available, Archived, Deleted, Purged
    }
}
