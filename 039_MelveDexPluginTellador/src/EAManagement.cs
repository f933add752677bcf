/*
 * Serves as the plugin's entry object: the constructor builds the per-instance settings, logger
 * and Dal, and the host then calls InitAsync, TerminateAsync and the status queries. Connection
 * status is kept in one field and published through ConnectionStatusChanged only when it differs
 * from the last value. GetEFT passes the same Dal, settings and logger to each new EFT, so all
 * payment objects share one terminal connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Tellador
{
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Last published status; it starts at the enum's default value, so a first change to that
        /// value raises no event.
        /// </summary>
        private ConnectionStatus _connectionStatus;

        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;
        private readonly string _id;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The settings key includes the instance id, so separate plugin instances keep
            // separate settings.
            _settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.Tellador-{id}"));
            _id = id;
            _pluginLogger = new PluginLogger();
            _dal = new Dal(_settingsService, _pluginLogger);
        }

        public async Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, $"Plugin: {GetType().Namespace}");

            try
            {
                // ConnectAsync catches connect errors itself, so a failed connect still reaches
                // the Active line; the catch below sees only exceptions raised outside that inner
                // handler.
                var cashierHandle = await _dal.ConnectAsync();

                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in init: {e}");
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");

            try
            {
                // Status changes before the disconnect runs, and the returned task is not awaited
                // here, so a Disconnect failure reaches the caller through the task and not
                // through this catch.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return _dal.DisconnectAsync();
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in terminate: {e}");
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetEFT()");
            // Each call builds a new EFT with its own store services, but all of them share this
            // instance's Dal.
            return new EFT(_dal, _settingsService, _pluginLogger, _id);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");

            try
            {
                // Reports Active without asking the Dal; the catch is reached if a status
                // subscriber or the logger throws.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"GetConnectionStatusAsync() failed: {e}");
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");

            var interfaceTypes = await InterfaceService.GetTypesAsync(this);
            return interfaceTypes;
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
            if (status == _connectionStatus)
            {
                return;
            }

            _pluginLogger.Log(LoggingLevel.DEBUG, "Connection status changed to: " + status);
            _connectionStatus = status;
            // Subscribers run synchronously on the calling thread, inside the callers' try blocks.
            ConnectionStatusChanged?.Invoke(status);
        }
    }
}
