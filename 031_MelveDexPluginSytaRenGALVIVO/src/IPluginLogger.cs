/*
 * Declares a logger that takes an ILogService, writes messages at a level and exposes a Logger
 * handle.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);

        void Log(LoggingLevel loggingLevel, string message);

        Logger GetLogHandle();
    }
}
