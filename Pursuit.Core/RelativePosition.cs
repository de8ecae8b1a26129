using Pursuit.Common;

namespace Pursuit.Core
{
    /// <summary>
    /// OnTop is 0, so an unset RelativePosition means index 0.
    /// </summary>
    public enum RelativePosition
    {
        OnTop,           // i.e., At Top, at index 0
        AtBottom,
        BeforePrevious,  // Most of the rest are internal to the editor/document
        AfterNext,
        BeforeWob,
        AfterWob,
        AtIndex
    }
}
