/*
 * Appends a timestamped line to a per-day log file in the logs folder under the application base
 * directory, and echoes the same line through ConsoleUtility.
 */
using System;
using System.IO;

namespace TelreVia.Utilities
{
    public static class ILogger
    {
        public static void WriteLine(string message)
        {
            string currentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            string logDirectory = Path.Combine(currentDirectory, "logs");
            // DateTime.Today gives each local calendar day its own file, named log_ followed by
            // eight digits in year, month, day order.
            string logFileName = String.Format("log_{0:yyyyMMdd}.txt", DateTime.Today);
            string logFilePath = Path.Combine(logDirectory, logFileName);

            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            // The s format is sortable: yyyy-MM-ddTHH:mm:ss in local time, with no offset.
            var logMessgaePattern = string.Format("{0:s}: {1}", DateTime.Now, message);
            using (var writer = new StreamWriter(logFilePath, true))
            {
               
                ConsoleUtility.WriteLine(logMessgaePattern);
                writer.WriteLine(logMessgaePattern);
            }
        }
    }
}
