/*
 * Wraps one Logger created with the plugin, forwards the log service and every message to it, and
 * exposes that same instance through GetLogHandle for the validators.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Nepting
{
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
}
