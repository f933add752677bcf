/*
 * Wraps one Logger created in the constructor. Log and SetLogService forward to it, and
 * GetLogHandle hands out that same instance, which EFT passes to its validation services.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.MultiPay.Standard
{
    public class PluginLogger : IPluginLogger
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
}
