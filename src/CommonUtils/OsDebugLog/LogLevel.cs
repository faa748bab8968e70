/*
 * Log severities, from VERBOSE (0) up to ERROR (3), in declaration order.
 */
namespace CommonUtils.OsDebugLog
{
    public enum LogLevel
    {
        VERBOSE,
        INFO,
        WARNING,
        ERROR,
    }
}
