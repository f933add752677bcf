/*
 * Serves as the plugin's entry object. The constructor builds one settings service, one logger and
 * one Dal, and every EFT from GetEFT shares those three. Connection state lives in
 * _connectionStatus and changes only through OnConnectionStatusChanged, which raises
 * ConnectionStatusChanged only when the new value differs from the stored one. InitAsync,
 * TerminateAsync and GetConnectionStatusAsync report fixed statuses and log exceptions instead of
 * rethrowing them.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using MelveDex.Core;
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Domain.ExternalAccessoryManagement;

    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;
        /// <summary>
        /// Starts at the enum's default value, so the first reported status that differs from that
        /// default fires the event.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The settings key is the plugin name plus "-" plus id, so id "2" gives
            // "MelveDex.Plugin.RedebanSIPService-2"; Settings.CreateSettings registers the fixed
            // entries and returns the same service.
            this._settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.RedebanSIPService" + "-" + id));
            this._pluginLogger = new PluginLogger();
            // The single Dal made here is shared by EAMService and by every EFT from GetEFT.
            this._dal = new Dal(this._settingsService, this._pluginLogger);
            this._eamService = new EAMService(_dal);
        }

        public Task InitAsync()
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            this._pluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.RedebanSIPService");

            try
            {
                // Reports Active straight away because no link is opened yet; listeners fire only
                // if the status differs from the last one.
                this.OnConnectionStatusChanged(ConnectionStatus.Active);

                return Task.CompletedTask;
            }
            catch (Exception exception)
            {
                // The exception is only logged, and the caller still receives a completed task.
                this._pluginLogger.Log(LoggingLevel.ERROR, $"Error in init: {exception}");
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");

            try
            {
                // Raised again in the catch so the host still sees UnInitialised if logging or a
                // listener throws.
                this.OnConnectionStatusChanged(ConnectionStatus.UnInitialised);

                return Task.CompletedTask;
            }
            catch (Exception exception)
            {
                this.OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                this._pluginLogger.Log(LoggingLevel.ERROR, $"Error in terminate: {exception}");
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Returns a new EFT on each call; instances are not cached, but they share this object's
        /// Dal, settings service and logger.
        /// </summary>
        public IEFT GetEFT()
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "GetEFT()");

            return new EFT(this._dal, this._settingsService, this._pluginLogger);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");

            try
            {
                // Reaching this always yields Active, as nothing here probes the terminal; the
                // Undefined branch runs only if a status listener throws.
                this.OnConnectionStatusChanged(ConnectionStatus.Active);

                return Task.Run(() =>
                {
                    return ConnectionStatus.Active;
                });
            }
            catch (Exception exception)
            {
                this._pluginLogger.Log(LoggingLevel.WARNING, $"GetConnectionStatusAsync() failed: {exception}");
                // The catch logs first and then raises Undefined. Because the status is stored
                // before listeners run, a listener that threw on Active leaves Active stored, so
                // Undefined differs and fires again.
                this.OnConnectionStatusChanged(ConnectionStatus.Undefined);

                return Task.Run(() =>
                {
                    return ConnectionStatus.Undefined;
                });
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");

            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "GetSettings()");

            return this._settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "SetLogService()");

            // Forwards to the PluginLogger that every EFT from GetEFT also uses, so setting the
            // service once covers all of them.
            this._pluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Duplicates are dropped. After InitAsync stores Active, a later
            // GetConnectionStatusAsync passes Active again, and nothing is logged or raised.
            if (status != this._connectionStatus)
            {
                this._pluginLogger.Log(LoggingLevel.DEBUG, "Connection status changed to: " + status);
                // The value is stored before the event fires, so a listener that throws still
                // leaves the new status recorded.
                this._connectionStatus = status;
                this.ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
