/*
 * Declares the plugin logger; Settings calls Log at ERROR level before each configuration
 * exception it throws.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Moneris.Standard
{
    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);
        void Log(LoggingLevel loggingLevel, string message);
        Logger GetLogHandle();
    }
}
