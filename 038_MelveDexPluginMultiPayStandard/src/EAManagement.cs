/*
 * Acts as the plugin entry object. It owns a settings service named after the plugin id and one
 * logger, and hands out EFT instances that share both. It keeps a connection status that changes
 * only through OnConnectionStatusChanged, and the status is set without contacting the terminal.
 * InitAsync and GetConnectionStatusAsync move it to Active and TerminateAsync moves it back to
 * UnInitialised. Listeners hear of it only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;


namespace MelveDex.Plugin.MultiPay.Standard
{
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Starting at UnInitialised means the first InitAsync call does raise
        /// ConnectionStatusChanged.
        /// </summary>
        private ConnectionStatus _connectionStatus = ConnectionStatus.UnInitialised;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly string _pluginId;
        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            _pluginId = id;
            // For id "2" the settings name is "MelveDex.Plugin.MultiPay.Standard-2", so different
            // plugin ids keep separate settings.
            _settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.MultiPay.Standard-" + id));
            _pluginLogger = new PluginLogger();
        }

        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "Plugin: MelveDex.Plugin.MultiPay.Standard");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                // Reached only if the status change itself throws, for example in a listener. The
                // failure is logged and InitAsync still completes normally.
                _pluginLogger.Log(LoggingLevel.ERROR, "Something failed in Init: " + e);
                return Task.CompletedTask;
            }                      
        }

        public async Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
            }
            catch (Exception e)
            {
                // The status field is assigned before listeners run. So when a listener threw,
                // this second call finds UnInitialised already set and returns without raising the
                // event again.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.ERROR, "Something failed in Terminate: " + e);
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            // Each call builds a new EFT with its own Dal, TCP client and recovery vault, sharing
            // the settings service and logger held here.
            return new EFT(_settingsService, _pluginLogger, _pluginId);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetConnectionStatusAsync() failed: " + e);
                // The field was already set to Active before the listener failed. This call moves
                // it on to Undefined and raises the event once more.
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG,"SetLogService()");
            _pluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Repeated reports of the same status are dropped. GetConnectionStatusAsync reports
            // Active on every call, so it raises the event only when the stored status was
            // something else.
            if (status == _connectionStatus) return;
            _pluginLogger.Log(LoggingLevel.WARNING, "Connection status changed to: " + status);
            _connectionStatus = status;
            ConnectionStatusChanged?.Invoke(status);
        }
    }
}
