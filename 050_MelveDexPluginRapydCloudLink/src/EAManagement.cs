/*
 * Plugin entry point for RapydCloudLink: the constructor builds the settings, key-value store,
 * logger, REST client, response handler, DAL and EFT objects for one instance id, and the host
 * reaches them through GetEFT and GetSettingsService. Connection status is set locally rather than
 * probed: InitAsync and GetConnectionStatusAsync report Active, TerminateAsync reports
 * UnInitialised, and OnConnectionStatusChanged raises the event only on a real change. Pairing
 * state is a device token in the store service, which PairDeviceAsync fills through the DAL's
 * register-then-fetch sequence and UnpairDeviceAsync clears.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RapydCloudLink.Services;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.RapydCloudLink
{
    public class EAManagement : IEAManagement, IPair, IPairOnTerminal
    {
        /// <summary>
        /// Last status raised; compared in OnConnectionStatusChanged so repeated reports of the
        /// same status fire no event.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IKeyValueStoreService _keyValueStoreService;
        private readonly IStoreService _storeService;

        private readonly string _id;
        private readonly IDAL _dal;
        private EFT _eft;

        public event ConnectionStatusChanged ConnectionStatusChanged;
        public event PairingEventHandler PairingCodeCreated;


        /// <summary>
        /// The id scopes both the settings and the key-value store, so two instances with different
        /// ids keep separate settings and device tokens.
        /// </summary>
        public EAManagement(string id)
        {
            _settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.RapydCloudLink-{id}"));
            _keyValueStoreService = new KeyValueStoreService($" MelveDex.Plugin.RapydCloudLink-{id}");
            _pluginLogger = new PluginLogger();
            _id = id;

            // The base URL is read once here, so a changed Endpoint setting only takes effect for
            // a newly constructed instance.
            IRestClient restClient = new RestClient(_settingsService.GetValueString(SettingType.Endpoint));
            IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);
            _dal = new DAL(_settingsService, _pluginLogger, responseHandler, restClient);
            _storeService = new StoreService(_keyValueStoreService);
            _eft = new EFT(_dal, _settingsService, _pluginLogger, _id, _storeService);
        }

        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.RapydCloudLink");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in init: " + e);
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
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in terminate: " + e);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            return _eft;
        }

        /// <summary>
        /// Reports Active without contacting the service; the Undefined branch is reached only if
        /// raising the status event throws.
        /// </summary>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, $"GetConnectionStatusAsync() failed: " + e);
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

        /// <summary>
        /// Updates the field before invoking subscribers, so a handler that reads the status sees
        /// the new value.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Connection status changed to: " + status.ToString());
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        /// <summary>
        /// Registration runs only when the stored token equals the empty string; the fetched token
        /// is saved even when FetchDeviceToken timed out and returned an empty string, and the
        /// result is true only for a non-empty token.
        /// </summary>
        public async Task<bool> PairDeviceAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Pairing device");

            var deviceToken = _storeService.GetDeviceToken();
            if (deviceToken == "")
            {
                // Raised before registering so the host can show the prompt while the DAL waits up
                // to 60 seconds for the token.
                PairingCodeCreated?.Invoke("Press Manual Pair on device");
                await _dal.RegisterTerminal();
                deviceToken = await _dal.FetchDeviceToken();
                _storeService.SaveDeviceToken(deviceToken);
            }

            return !string.IsNullOrEmpty(deviceToken);
        }

        /// <summary>
        /// Reads only the stored token, so a device counts as paired once any non-empty token is
        /// saved, with no call to the service.
        /// </summary>
        public Task<bool> IsPairedAsync()
        {
            var deviceToken = _storeService.GetDeviceToken();

            _pluginLogger.Log(LoggingLevel.DEBUG, "Device Token: " + (string.IsNullOrEmpty(deviceToken) ? "not set" : "set"));

            return Task.FromResult(!string.IsNullOrEmpty(deviceToken));
        }

        /// <summary>
        /// Clears the correlation id together with the token, so after unpairing nothing from the
        /// previous pairing remains in the store.
        /// </summary>
        public Task<bool> UnpairDeviceAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Unpairing device");

            _storeService.ClearDeviceToken();
            _storeService.ClearCorrelationId();
            return Task.FromResult(true);
        }
    }
}
