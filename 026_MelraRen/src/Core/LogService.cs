/*
 * Writes text log entries to one file per day inside a per-name folder next to the assembly, and
 * can return that whole folder as zip bytes. Every write goes through LogEntryToFile. It filters
 * by MinLoggingLevel, creates the folder if needed, and calls CheckLogDateAndUpdate to point
 * fileLocation at today's file before appending.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MelveDex.Domain;

namespace MelraRen.Core
{
        public class LogService : ILogService
        {
                /// <summary>
                /// Entries with a level below this are dropped; if never set, it holds the enum's
                /// default value.
                /// </summary>
                public LoggingLevel MinLoggingLevel;

                readonly string folderLocation;
                private string fileLocation;

                public LogService(string fileName)
                {
                        // Folder is <assembly dir>/Logs/<fileName>, found by removing
                        // "MelraRen.dll" from the assembly path.
                        this.folderLocation = Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("MelraRen.dll", ""), @"Logs", $"{fileName}");
                        // Example: fileName "pay" gives .../Logs/pay/pay-log-dd.MM.yyyy.txt, with
                        // today's date filled in.
                        this.fileLocation = Path.Combine(folderLocation, $"{fileName}-log-{GetDate()}.txt");
                }

                public void Log(DateTime timeStamp, LoggingLevel logLevel, string message)
                {
                        // Uses the caller's timestamp to give "<time> <LEVEL> : <message>".
                        // ServiceLog below stamps DateTime.Now itself and adds " Pay Service"
                        // before the colon.
                        var logEntry = $"{timeStamp.ToString()} {logLevel.ToString()} : {message}";
                        LogEntryToFile(logEntry, logLevel);
                }

                public void ServiceLog(LoggingLevel logLevel, string message)
                {
                        var logEntry = $"{DateTime.Now.ToString()} {logLevel.ToString()} Pay Service : {message}";

                        LogEntryToFile(logEntry, logLevel);
                }

                public void LogEntryToFile(string logEntry, LoggingLevel level)
                {
                        if (level < MinLoggingLevel) return;
                        // Directory creation sits outside the try, so a failure here reaches the
                        // caller instead of being ignored.
                        if (!Directory.Exists(folderLocation))
                        {
                                Directory.CreateDirectory(folderLocation);
                        }

                        CheckLogDateAndUpdate();

                        try
                        {
                                using (FileStream fs = new FileStream(fileLocation, FileMode.Append))
                                {
                                        using (StreamWriter sw = new StreamWriter(fs))
                                        {
                                                sw.WriteLine(logEntry);
                                        }
                                }
                        }
                        catch
                        {
                                //To avoid circular exceptions, failures while writing the log are ignored
                        }
                }

                public byte[] GetLogs()
                {
                        // The zip is a sibling of the folder, for example .../Logs/pay-log.zip, so
                        // the archive is not written into the folder being zipped.
                        var logZipLocation = Path.Combine(new[] { folderLocation + "-log.zip" });
                        try
                        {
                                // Files go at the archive root because the base directory is
                                // excluded. CreateFromDirectory fails if the zip already exists,
                                // so the finally block deletes it after every call.
                                ZipFile.CreateFromDirectory(folderLocation, logZipLocation, CompressionLevel.Fastest, false);

                                var bytes = File.ReadAllBytes(logZipLocation);
                                return bytes;
                        }
                        catch (Exception ex)
                        {
                                Log(DateTime.Now, LoggingLevel.ERROR, "Unable to get or zip log file, Ex: " + ex.Message);

                                var e = new ServiceException(ServiceException.ServiceErrorCode.Unknown, "Unable to get logs or zip them", ex);
                                throw ExceptionHandler.HandleBasicException(e);
                        }
                        finally
                        {
                                DeleteLog(logZipLocation);
                        }
                }

                public void DeleteLog(string location)
                {
                        try
                        {
                                if (File.Exists(location))
                                {
                                        File.Delete(location);
                                }
                        }
                        catch (Exception ex)
                        {
                                // Logged instead of thrown, so a failed delete cannot replace the
                                // result or the exception of GetLogs.
                                Log(DateTime.Now, LoggingLevel.ERROR, "Unable to remove log file, Ex: " + ex.Message);
                        }
                }

                /// <summary>
                /// The dotted dd.MM.yyyy format contains no '-', so the text after the last '-' in
                /// the file name is exactly the date plus ".txt".
                /// </summary>
                string GetDate() => (DateTime.Now.Date).ToString("dd.MM.yyyy");

                void CheckLogDateAndUpdate()
                {
                        //On linux when local timezone is changed we have to clear the cached timezone data for Environment.LocalTime
                        TimeZoneInfo.ClearCachedData();
                        // Example: ".../pay-log-dd.MM.yyyy.txt" splits on '-', and the last piece
                        // without ".txt" is the date the file was opened for. The check below is
                        // plain string equality.
                        var lastLogDateInFile = fileLocation.Split(new[] { '-' }).Last().Replace(".txt", "");
                        var currentDate = GetDate();
                        if (lastLogDateInFile != currentDate)
                        {
                                this.fileLocation = fileLocation.Replace(lastLogDateInFile, GetDate());
                        }
                }
        }
}
