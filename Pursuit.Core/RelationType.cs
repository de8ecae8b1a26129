/*
 * Relation kinds, implicitly numbered 0 to 9; LocalWobRelation stores its own TypeID codes for
 * them.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public enum RelationType
    {
        Container,

        Tag,

        Creator,
        Owner,
        Assigned,
        Looped,
        Mentioned,

        CreatedIn,
        UpdatedIn,
        RemindIn
    }
}
