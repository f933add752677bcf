/*
 * Declares a logger that takes a log service, writes leveled messages and exposes its handle.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Nepting
{
    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);
        void Log(LoggingLevel loggingLevel, string message);
        Logger GetLogHandle();
    }
}
