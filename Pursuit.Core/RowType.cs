/*
 * Row kinds List and Hour, implicitly numbered 0 and 1.
 */
namespace Pursuit.Core
{
    public enum RowType
    {
        List,
        Hour
    }
}
