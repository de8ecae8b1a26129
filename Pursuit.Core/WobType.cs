/*
 * Kinds numbered Area (0) to Person (9), then Root (10) and Unset (11).
 */
namespace Pursuit.Core
{
    public enum WobType
    {
        Area, Desire, Ambition, Pursuit, Target, List, Card, Tag, Context, Person, Root, Unset
    }
}
