/*
 * Serves as the host-facing entry point of the plugin for one instance id: it creates a settings
 * store named after that id and a logger, and on request a new EFT bound to both. Connection
 * status is tracked in one field and announced through ConnectionStatusChanged only when it
 * changes. Init marks it Active and Terminate marks it UnInitialised, while a status query reports
 * Active unless an event handler throws.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Blikk
{
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Starts at the enum's default value, so the first change to any other status raises the
        /// event.
        /// </summary>
        private ConnectionStatus connectionStatus;
        private ISettingsService _settingsService;
        private readonly string _id;
        private PluginLogger _pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // Settings are keyed by the instance id, so several instances keep separate values.
            _settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Blikk-" + id));
            _id = id;
            _pluginLogger = new PluginLogger();
            _pluginLogger.Log(LoggingLevel.DEBUG, $"setting type endpoint: {SettingType.Endpoint}");
        }

        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.Blikk");
            try
            {
                // The catch below covers exceptions thrown by ConnectionStatusChanged handlers;
                // they are logged and the task still completes.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "Something failed in Init: " + ex.ToString());
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // The field is set before handlers run, so if a handler threw, this repeat call
                // finds the status unchanged and raises nothing.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.WARNING, "Something failed in Terminate: " + ex.ToString());
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            // Each call builds a new EFT with its own REST client and DAL; only the settings
            // service and logger are shared.
            return new EFT(this, _settingsService, _pluginLogger, _id);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
            try
            {
                // No connection is tested; the status is set and reported as Active.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => { return ConnectionStatus.Active; });
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "GetConnectionStatusAsync() failed: " + ex.ToString());
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => { return ConnectionStatus.Undefined; });
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetSettings()");
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "SetLogService()");
            _pluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Connection status changed to: " + status.ToString());
                // The field is updated before handlers run, so a handler that reads the status or
                // throws still leaves it at the new value.
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
