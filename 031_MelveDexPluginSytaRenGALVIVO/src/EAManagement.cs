/*
 * Acts as the plugin's entry object for one configured instance. It owns the settings, the logger
 * and the single Dal that every EFT it hands out shares. Connection status is not probed from the
 * terminal. Init and status queries report Active, terminate reports UnInitialised, and listeners
 * hear only about real changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;

        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The settings store is keyed by the instance id, so two instances with different ids
            // keep separate configuration.
            _settingsService = Settings.CreateSettings(new SettingsService($"{nameof(MelveDex)}.Plugin.SytaRen.GALVIVO-{id}"));
            _pluginLogger = new PluginLogger();
            // This one Dal is passed to every EFT created later, so they all see the same
            // LastTransactionId.
            _dal = new Dal(_settingsService, _pluginLogger);
            _eamService = new EAMService(_dal);
        }

        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, $"Plugin: {nameof(MelveDex)}.Plugin.SytaRen.GALVIVO");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                // An exception here can only come from a ConnectionStatusChanged handler. It is
                // logged and init still completes normally.
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in init: {e}");
            }

            return Task.CompletedTask;
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in terminate: {e}");
            }

            return Task.CompletedTask;
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
            // Each call builds a new EFT with fresh handlers, but all of them share this
            // instance's Dal, settings and logger.
            return new EFT(_dal, _settingsService, _pluginLogger);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");
            try
            {
                // Reports Active without contacting the terminal. The Undefined branch runs only
                // if a status-change handler throws.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "GetConnectionStatusAsync() failed: " + e);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "SetLogService()");
            _pluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Repeating the current status is a no-op, so subscribers are notified only on
            // transitions.
            if (status == _connectionStatus) return;
            _pluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status);
            // The field is stored before the event is raised, so the new status sticks even if a
            // handler throws.
            _connectionStatus = status;
            ConnectionStatusChanged?.Invoke(status);
        }
    }
}
