/*
 * Wraps one Core Logger created with the instance: SetLogService points its output, Log forwards
 * messages, and GetLogHandle hands that same Logger to other components so all write through one
 * sink.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.AdyenCom.Switch
{
    public class PluginLogger : IPluginLogger
    {
        private readonly Logger logger;

        public PluginLogger()
        {
            logger = new Logger();
        }

        public void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        public Logger GetLogHandle()
        {
            return logger;
        }
    }
}
