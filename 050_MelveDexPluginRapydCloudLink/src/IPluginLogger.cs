/*
 * Contract for a logger whose backing ILogService is supplied through SetLogService and whose
 * underlying Logger can be fetched directly.
 */
using MelveDex.Domain;
using MelveDex.Core;

namespace MelveDex.Plugin.RapydCloudLink
{
    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);
        void Log(LoggingLevel loggingLevel, string message);
        Logger GetLogHandle();
    }
}
