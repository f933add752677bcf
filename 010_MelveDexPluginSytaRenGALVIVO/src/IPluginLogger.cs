using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    // this is just a handler to the logger class in Core
    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);
        void Log(LoggingLevel loggingLevel, string message);
        Logger GetLogHandle();
    }
}
