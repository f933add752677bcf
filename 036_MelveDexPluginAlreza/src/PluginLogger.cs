/*
 * Wraps a single Logger so plugin code can write log lines that are routed to whatever ILogService
 * the host sets later; GetLogHandle hands that same Logger to the validation services.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Alreza;

internal class PluginLogger : IPluginLogger
{
    private readonly Logger _logger;


    public PluginLogger()
    {
        _logger = new Logger();
    }


    public void SetLogService(ILogService logService)
    {
        _logger.SetLogService(logService);
    }


    public void Log(LoggingLevel loggingLevel, string message)
    {
        _logger.Log(loggingLevel, message);
    }

    
    public Logger GetLogHandle()
    {
        return _logger;
    }
}
