/*
 * Wraps one Logger created at construction; log calls and the log service setting go to it, and
 * GetLogHandle exposes that same instance.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.UnionPay {
    public class PluginLogger {
        private readonly Logger logger;

        public PluginLogger() {
            logger = new Logger();
        }

        public void SetLogService(ILogService logService) {
            logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message) {
            logger.Log(loggingLevel, message);
        }

        public Logger GetLogHandle() {
            return logger;
        }
    }
}
