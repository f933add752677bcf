/*
 * Lets a log service be set, writes messages by logging level, and exposes a Logger handle.
 */
namespace MelveDex.Plugin.RazorPay
{
    using MelveDex.Core;
    using MelveDex.Domain;

    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);
        void Log(LoggingLevel loggingLevel, string message);
        Logger GetLogHandle();
    }
}
