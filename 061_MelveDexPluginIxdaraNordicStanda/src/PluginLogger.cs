using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard
{
    /// <summary>
    /// Plugin internal logger.
    /// </summary>
    public class PluginLogger
    {
        /// <summary>
        /// The single Logger behind this plugin. It is handed out through GetLogHandle so that
        /// validators write to the same sink.
        /// </summary>
        private readonly Logger _logger;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PluginLogger() =>
            // This should be the only place where internally a new Logger is created.
            // Do not ever replicate this code and create instances elsewhere.
            // Use the plugin logger of the EFT or PED object.
            _logger = new Logger();

        /// <summary>
        /// Set logging service from a Host application using this plugin.
        /// </summary>
        /// <param name="logService">The MelveDex Logging service instance to use.</param>
        public void SetLogService(ILogService logService) { _logger.SetLogService(logService); }

        /// <summary>
        /// Log a message with associated loggong level.
        /// </summary>
        /// <param name="loggingLevel">The logging level to use.</param>
        /// <param name="message"></param>
        public void Log(LoggingLevel loggingLevel, string message) { _logger.Log(loggingLevel, message); }

        /// <summary>
        /// Get a non null Logger to use as function or method argument.
        /// </summary>
        /// <returns></returns>
        public Logger GetLogHandle() { return _logger; }
    }
}
