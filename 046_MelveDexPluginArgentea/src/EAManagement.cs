/*
 * Acts as the plugin entry point the host talks to. It keeps a settings store keyed by the
 * instance id and one logger, and hands out a new EFT object on each GetEFT call, sharing both
 * with it. Connection status moves through OnConnectionStatusChanged, which raises
 * ConnectionStatusChanged only when the value actually changes. Init and the status query set
 * Active, and Terminate sets UnInitialised. None of these checks the payment device.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Argentea
{
    public class EAManagement : IEAManagement
    {
        public event ConnectionStatusChanged ConnectionStatusChanged;
        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public EAManagement(string id)
        {
            // Adding the id to the settings name gives each plugin instance its own settings.
            _settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Argentea-" + id));
            _pluginLogger = new PluginLogger();
        }

        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "Plugin: MelveDex.Plugin.Argentea");

            try
            {
                // If a ConnectionStatusChanged handler throws, the error is logged and init still
                // completes normally.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in init: " + e);
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");

            try
            {
                // Both the normal path and the error path end in UnInitialised, and the second
                // call does nothing once the status already has that value.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in terminate: " + e);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            // Each call builds a new EFT with its own Dal and EFTService, while the settings and
            // logger are shared.
            return new EFT(_settingsService, _pluginLogger);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
                // Always reports Active. Undefined is returned only when a status-change handler
                // throws.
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
            _pluginLogger.Log(LoggingLevel.DEBUG, "SetLogService()");
            // Because this logger instance is handed to every EFT, the log service set here also
            // serves them.
            _pluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// Compares against the last stored status, so calling twice with the same value raises the
        /// event once. A call carrying the enum's default value before any change raises nothing.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status);
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
