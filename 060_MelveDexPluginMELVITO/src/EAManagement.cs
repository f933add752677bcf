using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.MELVITO
{
    /// <summary>
    /// MELVITO's EAManagement
    /// </summary>
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// The service that allows you to store key/value in a storage
        /// </summary>
        internal KeyValueStoreService KeyValueStoreService;
        /// <summary>
        /// The setting service that allows you to retrieve values from MelveDexAgent's setting
        /// </summary>
        internal ISettingsService SettingsService;

        /// <summary>
        /// Handling connection with Terminal
        /// </summary>
        internal DAL Dal;

        /// <summary>
        /// Store current connection status
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private PluginLogger _pluginLogger;

        /// <summary>
        /// The event that is triggered when we received a connection status change from the host application
        /// </summary>
        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Plugin's Logger
        /// </summary>
        internal PluginLogger PluginLogger
        {
            get
            {
                if (_pluginLogger == null)
                {
                    _pluginLogger = new PluginLogger();
                }
                return _pluginLogger;
            }
        }

        public EAManagement(string id)
        {
            // This name starts with a space but the key store name does not. Changing either one
            // points at a different store.
            SettingsService = Settings.CreateSettings(new SettingsService(" MelveDex.Plugin.MELVITO-" + id));
            KeyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.MELVITO-" + id);
            // The DAL reads the host address and timeout now, so later settings changes need a new
            // EAManagement.
            Dal = new DAL(SettingsService, this.PluginLogger);
        }
        /// <summary>
        /// Method is called when your plugin is initted
        /// </summary>
        public Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            PluginLogger.Log(LoggingLevel.DEBUG, "Plugin: MelveDex.Plugin.MELVITO");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);

                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.FATAL, "Something failed in Init: " + e.ToString());
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Method is called when your plugin is terminated
        /// </summary>
        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);

                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                PluginLogger.Log(LoggingLevel.FATAL, "Something failed in Terminate: " + e.ToString());
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Called to return your plugin EFT object
        /// </summary>
        /// <returns></returns>
        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            // Passes the field, not the property, so it is null unless PluginLogger was read
            // earlier. The Log call just above does read it.
            return new EFT(this, _pluginLogger);
        }

        /// <summary>
        /// Called to return your plugin status
        /// </summary>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");
            try
            {
                // Always reports Connected without contacting the terminal. Ping is what actually
                // checks the terminal.
                OnConnectionStatusChanged(ConnectionStatus.Active);

                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.FATAL, "GetConnectionStatusAsync() failed: " + e.ToString());

                OnConnectionStatusChanged(ConnectionStatus.Undefined);

                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }

        /// <summary>
        /// Method is called to get the features of your plugin
        /// </summary>
        /// <returns></returns>
        public async Task<System.Collections.Generic.List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");

            return await InterfaceService.GetTypesAsync(this);
        }

        /// <summary>
        /// Method is called to get the properties of your plugin that is needed by MelveDexAgent
        /// </summary>
        /// <returns></returns>
        public async Task<System.Collections.Generic.Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPropertiesAsync()");

            // Decide what properties you want returned to the host application
            return await Task.Run(() =>
            {
                return new System.Collections.Generic.Dictionary<EAMProperties, string>();
            });
        }

        /// <summary>
        /// Method is called to get the setting service, this is created by the host application, the plugin just needs to specify what it will get from it
        /// Refer to <see cref="SettingType"/> below
        /// </summary>
        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return SettingsService;
        }

        /// <summary>
        /// Method is called to get the LogService, this is created by the host application, the plugin just needs to provide an instance to this class
        /// </summary>
        /// <param name="logService"></param>
        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Fires the event only on a real change. The first call with the enum's default value
            // raises nothing.
            if (status != _connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.WARNING, "Connection status changed to: " + status.ToString());
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        /// <summary>
        /// Ping / Status Check
        /// </summary>
        internal async Task Ping()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "Ping()");

            try
            {
                // Fails fast on missing settings before any network call.
                Dal.CheckSettings();
                var request_url = new RequestUrl(SettingsService, "ping");
                var request = new RestSharp.RestRequest(request_url.FinalURL);
                var response = await Dal.ExecuteAsync(RequestHandler.CreatePingRequest(request, SettingsService));
                // A timeout throws in ExecuteAsync before this line. A non-JSON body throws here
                // and ends up as SystemError below.
                var pingResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<MelveDex.Plugin.MELVITO.Responses.Ping>(response.Content);
                var pingResult = ResponseHandler.ProcessPingResponse(pingResponse);

                // Connection Error
                if (pingResult == null)
                {
                    throw new Domain.EFT.EFTException(Domain.EFT.EFTException.EFTErrorCode.Unknown, "Could not get Ping result");
                }
                
                // Terminal is not paired to LSPAgent
                if (pingResult == "0")
                {
                    throw new EAException(EAException.EAErrorCode.DevicePairingNeeded, "Terminal pairing is required");
                }
                // Terminal is busy due to payment flow or background flow
                else if (pingResult == "2")
                {
                    throw new EAException(EAException.EAErrorCode.DeviceIsBusy, "Terminal is busy");
                }
            }
            catch (EngineException)
            {
                // Lets plugin errors such as NotPaired and InProgress through unchanged, so they
                // are not rewrapped as SystemError.
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.FATAL, "Error in Ping: " + e.ToString());
                throw new Domain.EFT.EFTException(Domain.EFT.EFTException.EFTErrorCode.Unknown, "Could not get Ping result", e);
            }
        }
    }
}
