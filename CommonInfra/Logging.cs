// CommonInfra.Logging: the in-house log file that no folder holds, written from its callers
// (MX.Models.Mylog): appends time-stamped lines to a named file in a folder.
using System;
using System.IO;
using System.Reflection;

namespace CommonInfra
{
    public class Logging : IDisposable
    {
        private readonly object writeLock = new object();
        private StreamWriter writer;

        public Logging(string path, string fileName)
        {
            if (string.IsNullOrWhiteSpace(path))
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Directory.CreateDirectory(path);
            writer = new StreamWriter(new FileStream(Path.Combine(path, fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }

        public void Writeline(string message)
        {
            lock (writeLock)
            {
                if (writer != null)
                    writer.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + message);
            }
        }

        public void Dispose()
        {
            lock (writeLock)
            {
                if (writer != null)
                    writer.Dispose();
                writer = null;
            }
        }
    }
}
