/*
 * Logging contract: a message or an exception, each tagged with a LogLevel.
 */
using System;

namespace CommonUtils.OsDebugLog
{
    public interface ILogger
    {
        void Log(LogLevel level, string message);
        void Log(LogLevel level, Exception exception);
    }
}
