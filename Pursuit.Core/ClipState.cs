/*
 * Clip lifecycle states 0 to 5; LocalWobClip stores them as its own StateID codes.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public enum ClipState
    {
        Ghost = 0,
        AddToNode = 1,
        New = 2,
        Available = 3,
        Deleted = 4,
        Purged = 5
    }
}
