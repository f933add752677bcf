/*
 * Single-row table holding the minimum log level as an int.
 */
namespace MelraRen.Core.SQLite.Tables
{
    public class MinLoggingLevel
    {
        public int ID { get; set; }
        public int LoggingLevel { get; set; }

    }
}
