namespace MelveDex.Plugin.PlanetPayment.Standard
{
    using MelveDex.Domain;

    /// <summary>
    /// Owns one Core.Logger for the plugin and hands it to collaborators such as the TCP client.
    /// </summary>
    public class PluginLogger
    {
        private readonly Core.Logger logger;

        public PluginLogger()
        {
            logger = new Core.Logger();
        }

        public void SetLogService(ILogService logService)
        {
            this.logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        public Core.Logger GetLogHandle()
        {
            return this.logger;
        }
    }
}
