/*
 * Acts as the Apex plugin's entry point. Its constructor builds one settings service keyed by the
 * plugin id and wires it into the service wrapper, data-access layer and EAM service, and GetEFT
 * hands out EFT objects that share these pieces. Lifecycle calls move a cached connection status
 * between Active and UnInitialised, and ConnectionStatusChanged is raised only when that value
 * actually changes. Nothing here contacts the terminal service: status is reported as Active
 * without a check, and UpdateAsync performs no update.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;

namespace MelveDex.Plugin.Apex
{
    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;

        private ConnectionStatus _connectionStatus;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;
        private readonly IServiceWrapper _serviceWrapper;
        private readonly IStoreService _storeService;
        private readonly IKeyValueStoreService _keyValueStoreService;

        /// <summary>
        /// Settings must be created first, because ServiceWrapper and Dal read the endpoint,
        /// timeout and certificate settings in their own constructors. Settings are scoped by id,
        /// but the key-value store name is not, so instances with different ids use one store name.
        /// </summary>
        public EAManagement(string id)
        {
            _settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.Apex-{id}"));

            _pluginLogger = new PluginLogger();
            _serviceWrapper = new ServiceWrapper(_settingsService);
            _dal = new Dal(_settingsService, _pluginLogger, _serviceWrapper);
            _eamService = new EAMService(_dal);
            _keyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.Apex");

            _storeService = new StoreService(_keyValueStoreService);
        }
        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "Plugin: MelveDex.Plugin.Apex");
            try
            {
                // Errors never reach the caller: if a ConnectionStatusChanged handler throws, the
                // error is logged and InitAsync still completes.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in init: " + ex);
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // _connectionStatus is assigned before the event fires. If a handler threw in the
                // try block, the status is therefore already UnInitialised, and this second call
                // does nothing.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in terminate: " + ex);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
            // Each call returns a new EFT, but all of them share the Dal, settings, logger and
            // store service built in the constructor.
            return new EFT(_dal, _settingsService, _pluginLogger, _storeService);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");
            try
            {
                // Always reports Active without contacting the service. The catch path is reached
                // only if a status-change handler throws; the status then becomes Undefined and
                // the event is raised again with that value.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "GetConnectionStatusAsync() failed: " + ex);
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

        public async Task UpdateAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "UpdateSetting()");

            try
            {
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                _pluginLogger.Log(LoggingLevel.INFO, "UpdateAsync called but no action performed.");
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Update Exception: " + ex);
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Something whent wrong when updating the terminal", ex);
            }
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // A repeated status is ignored, so repeated InitAsync or GetConnectionStatusAsync
            // calls raise the event once until the status moves to another value.
            if (status != this._connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status.ToString());
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
