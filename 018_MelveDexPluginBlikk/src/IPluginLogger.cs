/*
 * Leveled logging contract that can be given a log service and exposes its logger handle.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.Blikk
{
    public interface IPluginLogger
    {
        void Log(LoggingLevel loggingLevel, string message);
        void SetLogService(ILogService logService);
        MelveDex.Core.Logger GetLogHandle();
    }
}
