/*
 * Declares a logger given an ILogService, writing leveled messages and exposing a Logger handle.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Tellador
{
    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);

        void Log(LoggingLevel loggingLevel, string message);

        Logger GetLogHandle();
    }
}
