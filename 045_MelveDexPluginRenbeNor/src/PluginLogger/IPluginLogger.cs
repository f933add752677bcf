/*
 * Leveled logging over an injectable log service, also exposing a Core.Logger handle.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.RenbeNor.PluginLogger
{
    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);

        void Log(LoggingLevel loggingLevel, string message);

        Core.Logger GetLogHandle();
    }
}
