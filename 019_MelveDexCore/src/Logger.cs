/*
 * Writes log messages through an injectable ILogService, prefixing each with a version string read
 * when the service is set. Until SetLogService is called, Log does nothing.
 */
using MelveDex.Domain;
using System;

namespace MelveDex.Core
{
    public class Logger
    {
        private readonly object locker = new object();
        private ILogService logService = null; // default to Null instance (don't log) 
        private string version;

        public void SetLogService(ILogService logServiceImplementation)
        {
            logService = logServiceImplementation;
			// The version is read only here, so it reflects the setting at the time the service
			// was assigned.
			var settingsService = new SettingsService("MelveDex.Domain.Version");
			version = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.Version);
        }

        public void Log(LoggingLevel logLevel, string message)
        {
            // The lock serializes calls, so entries from different threads are handed to the
            // service one at a time.
            lock (locker)
            {
                if (logService == null)
                {
                    return;
                }

                logService?.Log(DateTime.Now, logLevel, $"v{version} - {message}");
            }
        }
    }
}
