using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.PrisaRex
{
    /// <summary>
    /// This interface allows an instance of the plugin logger to be 
    /// injected into the service layer. 
    /// </summary>
    public interface IPluginLogger
    {
        /// <summary>
        /// Sets the internal LogService to the service passed
        /// </summary>
        /// <param name="logService"></param>
        void SetLogService(ILogService logService);

        /// <summary>
        /// Passes the log message and logging level to the internally referenced LogService
        /// </summary>
        /// <param name="loggingLevel"></param>
        /// <param name="message"></param>
        void Log(LoggingLevel loggingLevel, string message);
        /// <summary>
        /// A singleon instance of the logger reference. 
        /// </summary>
        /// <seealso cref="MelveDex.Core.Logger"/>
        /// <returns></returns>
        Logger GetLogHandle();
    }
}
