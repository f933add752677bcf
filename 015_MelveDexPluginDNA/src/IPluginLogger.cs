/*
 * Logging contract that receives its ILogService through a setter and writes messages at a chosen
 * level.
 */
namespace MelveDex.Plugin.DNA
{
    using Domain;

    using Core;

    public interface IPluginLogger
    {
        void SetLogService(ILogService logService);

        void Log(LoggingLevel loggingLevel, string message);

        Logger GetLogHandle();
    }
}
