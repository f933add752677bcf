using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain.Steps.Purchase;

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
            _pluginLogger.Log(LoggingLevel.Trace, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.Trace, "Plugin: MelveDex.Plugin.Apex");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.OK);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.Error, "Error in init: " + ex);
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.Trace, "TerminateAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Disconnected);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                OnConnectionStatusChanged(ConnectionStatus.Disconnected);
                _pluginLogger.Log(LoggingLevel.Error, "Error in terminate: " + ex);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.Trace, "GetEFT()");
            return new EFT(_dal, _settingsService, _pluginLogger, _storeService);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.Trace, "GetConnectionStatusAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.OK);
                return Task.Run(() => ConnectionStatus.OK);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.Warning, "GetConnectionStatusAsync() failed: " + ex);
                OnConnectionStatusChanged(ConnectionStatus.NoResponse);
                return Task.Run(() => ConnectionStatus.NoResponse);
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.Trace, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {

            _pluginLogger.Log(LoggingLevel.Trace, "GetSettings()");
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.Trace, "SetLogService()");
            _pluginLogger.SetLogService(logService);
        }

        public async Task UpdateAsync()
        {
            _pluginLogger.Log(LoggingLevel.Trace, "UpdateSetting()");

            try
            {
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                _pluginLogger.Log(LoggingLevel.Info, "UpdateAsync called but no action performed.");
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.Error, "Update Exception: " + ex);
                throw new EAException(EAException.EAErrorCode.Fail, "Something whent wrong when updating the terminal", ex);
            }
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != this._connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.Info, "Connection status changed to: " + status.ToString());
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
