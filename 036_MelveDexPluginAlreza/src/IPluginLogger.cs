/*
 * Declares leveled logging, an injectable ILogService and access to a Logger handle.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Alreza;

internal interface IPluginLogger
{
    void SetLogService(ILogService logService);
    void Log(LoggingLevel loggingLevel, string message);

    Logger GetLogHandle();
}
