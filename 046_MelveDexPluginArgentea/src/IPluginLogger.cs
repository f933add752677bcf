/*
 * Logging contract: takes a log service, writes messages at a level and exposes a Logger handle.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Argentea
{
    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);

        void Log(LoggingLevel loggingLevel, string message);

        Logger GetLogHandle();
    }
}
