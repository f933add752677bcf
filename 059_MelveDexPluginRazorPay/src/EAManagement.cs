/*
 * Sets up one plugin instance keyed by an id: per-instance settings and key-value storage, a
 * logger, and one Dal that every EFT from GetEFT shares. Connection status lives in a single
 * field. OnConnectionStatusChanged raises ConnectionStatusChanged only when the value actually
 * changes, so InitAsync, TerminateAsync and GetConnectionStatusAsync can report the same state
 * repeatedly without duplicate notifications. The host's log service, once given through
 * SetLogService, is forwarded to the shared logger.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RazorPay.Services.RecoveryVaultService;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.RazorPay
{
    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;
        /// <summary>
        /// Starts at the enum's default value, so a first change to that same value raises no
        /// event.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private readonly IRecoveryVaultService _recoveryVaultService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;
        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The id keeps the settings of several instances apart; the key-value store below uses
            // a differently spaced prefix, so the two namespaces differ character for character.
            string settingNamespace = "MelveDex.Plugin.RazorPay-" + id;
            var settingsService = new SettingsService(settingNamespace);
            _settingsService = Settings.CreateSettings(settingsService);

            string keyValueStoreNamespace = "MelveDex.Plugin.RazorPay - " + id;
            var keyValueStore = new KeyValueStoreService(keyValueStoreNamespace);
            _recoveryVaultService = new RecoveryVaultService(keyValueStore);

            _pluginLogger = new PluginLogger();

            _dal = new Dal(_settingsService, _pluginLogger);
            _eamService = new EAMService(_dal);
        }
        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.RazorPay");

            // An exception here can only come from the status notification, either logging or a
            // subscriber; it is logged and init still completes.
            try
            {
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
            _pluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                // Repeats the change; if the field was already updated before the failure, this
                // call does nothing because the value is unchanged.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in terminate: " + e);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            // Each call returns a new EFT, but all of them share this instance's Dal, settings,
            // recovery vault and logger.
            return new EFT(_dal, _settingsService, _recoveryVaultService, _pluginLogger);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");

            try
            {
                // No probe is made: the status is reported as Active whenever the notification
                // succeeds, and Undefined only if it throws.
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
            // The field is updated before the event fires, so a throwing subscriber still leaves
            // the new status recorded and a repeat call stays silent.
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "Connection status changed to: " + status.ToString());
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
