/*
 * Defines plugin logging and exposes the underlying Logger that the validation services take.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using MelveDex.Domain;
    using MelveDex.Core;

    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);

        void Log(LoggingLevel loggingLevel, string message);

        Logger GetLogHandle();
    }
}
