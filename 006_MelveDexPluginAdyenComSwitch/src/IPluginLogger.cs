/*
 * Declares the logging contract that the plugin's services write through: level-tagged messages, a
 * replaceable log service and a logger handle.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.AdyenCom.Switch
{
    public interface IPluginLogger
    {
        void SetLogService(ILogService logService);

        void Log(LoggingLevel loggingLevel, string message);

        Logger GetLogHandle();
    }
}
