/*
 * Shared logger reached through Instance: each message is stamped with local time to the
 * millisecond and its level name, then written out. One lock covers the console and file writes,
 * so concurrent lines neither interleave nor differ in order between the two outputs; an exception
 * is logged as its ToString text.
 */
using System;
using System.Globalization;
using System.IO;

namespace CommonUtils.OsDebugLog
{
    /// <summary>
    /// Writes each line to the console and, once LogFilePath is set, appends it to that file.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly Logger m_instance = new Logger();
        private readonly object m_lock = new object();

        public static Logger Instance
        {
            get { return m_instance; }
        }

        public string LogFilePath { get; set; }

        public void Log(LogLevel level, string message)
        {
            // Invariant culture keeps the timestamp format the same on every machine.
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            lock (m_lock)
            {
                Console.WriteLine(line);
                if (!string.IsNullOrEmpty(LogFilePath))
                {
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
            }
        }

        public void Log(LogLevel level, Exception exception)
        {
            Log(level, exception.ToString());
        }
    }
}
