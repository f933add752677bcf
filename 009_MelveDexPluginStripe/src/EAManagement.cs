/*
 * Acts as the plugin's entry point. The constructor builds a settings service named from the id,
 * one logger and one Dal, and every object it hands out reuses them. GetEFT returns a new EFT on
 * each call, wired to that shared Dal, settings and logger. Connection status lives in
 * _connectionStatus. InitAsync, TerminateAsync and GetConnectionStatusAsync change it only through
 * OnConnectionStatusChanged, which raises the event only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Stripe
{
    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;
        /// <summary>
        /// Starts at the default ConnectionStatus value, so a first call to
        /// OnConnectionStatusChanged with that same value raises no event.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;
        public event ConnectionStatusChanged? ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The service name joins the prefix and the id, so id "7" gives
            // "MelveDex.Plugin.Stripe-7". CreateSettings adds the description and release-date
            // entries and returns the same service.
            _settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Stripe-" + id));
            _pluginLogger = new PluginLogger();
            _dal = new Dal(_settingsService, _pluginLogger);
            _eamService = new EAMService(_dal);
        }

        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.Stripe");
            try
            {
                // Status is reported as Active without contacting the terminal, since the DAL
                // does not open any connection yet.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                // A throwing status handler ends up here; it is logged and the returned task still
                // completes normally.
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in init: " + e);
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");
            try
            {
                // UnInitialised is also raised in the catch below, so listeners see the final state
                // even when logging or a handler throws.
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
            _pluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            return new EFT(_dal, _settingsService, _pluginLogger); // We need to pass dal to EFT so that it can share the same connection.
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
            try
            {
                // The status is always reported as Active here; the Undefined branch is
                // reached only if a ConnectionStatusChanged handler throws.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                // Logged at TRACE. By now _connectionStatus already holds Active, so raising
                // Undefined notifies handlers again, and a second throw from them propagates to
                // the caller.
                _pluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync() failed: " + e);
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
            // The same PluginLogger was given to the Dal and is given to every EFT, so from here
            // on they all log through the new service.
            _pluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "Connection status changed to: " + status);
                // The field is set before handlers run, so if one throws the new status is still
                // kept and a repeat call with the same value stays silent. For example, Active,
                // Active, UnInitialised raises two events.
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
