/*
 * Relation lifecycle states 0 to 4; LocalWobRelation stores them as different StateID codes.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public enum RelationState
    {
        Ghost = 0,
        New = 1,
        Available = 2,
        Deleted = 3,
        Purged = 4
    }
}
