/*
 * Log verbosity levels, ordered from None (0) up to Trace (3).
 */
namespace Pursuit.Core
{
    public enum LogLevel
    {
        None = 0,
        Error = 1,
        Info = 2,
        Trace = 3
    }
}
