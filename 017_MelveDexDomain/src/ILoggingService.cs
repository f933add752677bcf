using System;

namespace MelveDex.Domain
{
    public interface ILogService
    {
        /// <summary>
        /// The caller supplies the timestamp, so logged times reflect when the event happened, not
        /// when it was written.
        /// </summary>
        void Log(DateTime timeStamp, LoggingLevel logLevel, string message);
    }

    /// <summary>
    /// This enumeration defines the typical levels of logging that can be applied to printing messages.
    /// </summary>
    public enum LoggingLevel
    {
        /// <summary>
        /// Ordered from least to most severe, so comparisons like level &gt;= WARNING depend on
        /// this order.
        /// </summary>
        TRACE,
        DEBUG,
        INFO,
        WARNING,
        ERROR,
        FATAL
    }
}
