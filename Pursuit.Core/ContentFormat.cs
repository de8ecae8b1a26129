/*
 * Content formats, plain text, HTML, RTF or XAML, with fixed values 0 to 3.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public enum ContentFormat
    {
        PlainText = 0,
        HTML = 1,
        RTF = 2,
        XAML = 3
    }
}
