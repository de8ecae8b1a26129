/*
 * Lets string null-or-empty checks be called as extensions, even on null references.
 */
namespace Pursuit.Common
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string source)
        {
            return string.IsNullOrEmpty(source);
        }
    }
}
