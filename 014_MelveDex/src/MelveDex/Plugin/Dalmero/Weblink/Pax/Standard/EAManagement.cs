using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Dalmero.Weblink.Pax.Standard.Com;

namespace MelveDex.Plugin.Dalmero.Weblink.Pax.Standard
{
    /// <summary>
    /// Responsibility of the External Access Management component (EAM) is to provide connection management and base information
    /// about the plugin and its connection to the accessory (for instance, a card payment terminal).
    /// </summary>
    public class EAManagement : IEAManagement, IPair, IPairOnPOS
    {
        /// <summary>
        /// Holds ApiToken (the pairing result) and SaleId (the last transaction id). It is internal
        /// so EFT reads and writes the same store.
        /// </summary>
        internal KeyValueStoreService keyValueStoreService;
        private ConnectionStatus connectionStatus;
        private readonly ISettingsService settingsService;
        private PluginLogger _pluginLogger;
        /// <summary>
        /// Internal so EFT sends through this same instance.
        /// </summary>
        internal DAL dal;

        /// <summary>
        /// Created lazily on first use. EFT copies this reference in its constructor, so a later
        /// SetLogService call still reaches EFT's logging, because both hold the same PluginLogger.
        /// </summary>
        internal PluginLogger PluginLogger
        {
            get
            {
                if (this._pluginLogger == null)
                {
                    this._pluginLogger = new PluginLogger();
                }
                return this._pluginLogger;
            }
        }

        /// <summary>
        /// Event raised when there is change in the connection status.
        /// </summary>
        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Constructor for the EAM object.
        /// </summary>
        public EAManagement(string id)
        {
            // Add plugin's settings
            settingsService = Settings.CreateSettings(new SettingsService($"dalmero-weblink-{id}"));

            // Uses the same "dalmero-weblink-{id}" key as the settings. Instances with different
            // ids keep separate tokens and sale ids.
            this.keyValueStoreService = new KeyValueStoreService($"dalmero-weblink-{id}");

            dal = new DAL();
        }

        /// <summary>
        /// This method is optional.
        /// Implement it if initialization steps need to be done once independent of a POS session (for example bank creds).
        /// LS Pay calls this method when plugin is installed.
        /// LS Pay Engine may call this method again if EngineException is thrown.
        /// This method is called once per POS session.
        /// </summary>
        /// <returns>async Task</returns>
        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            PluginLogger.Log(LoggingLevel.INFO, "Plugin: Dalmero Weblink");

            try
            {
                await Task.Run(() =>
                {
                    // This only logs. Initialization never fails for a missing token; pairing is
                    // left to PairDeviceAsync.
                    if (this.keyValueStoreService.GetString(SettingType.ApiToken.ToString()) == string.Empty)
                    {
                        PluginLogger.Log(LoggingLevel.DEBUG, "Initialization finished, pair with device to get Auth Token. Cloud connected devices only need one pair to be active.");
                    }
                });

            }
            catch (EngineException)
            {
                // EngineException is rethrown unchanged so the engine can call InitAsync again, as
                // the summary describes.
                throw;
            }
        }

        /// <summary>
        /// This method is optional.
        /// Implement it if teardown steps need to be done once independent of a POS session.
        /// LS Pay calls this method when POS is shut down.
        /// LS Pay Engine may call this method again if EngineException is thrown.
        /// This method is called once per POS session.
        /// </summary>
        /// <returns>async Task</returns>
        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");
            try
            {
                await Task.Run(() =>
                {
                });
            }
            catch (Exception e)
            {
                // Any failure is reported as EAException Unknown, with the original exception kept
                // as the inner exception.
                throw new EAException(EAException.EAErrorCode.Unknown, e.Message, e);
            }
        }

        /// <summary>
        /// Returns an implementation of the IEFT interface.
        /// </summary>
        /// <returns>EFT</returns>
        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetEFT()");

            // Return instance of EFT
            return new EFT(this);
        }

        /// <summary>
        /// Optional method if needed by the POS for UI purposes. Returns the current connection status.
        /// </summary>
        /// <returns>ConnectionStatus</returns>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");

            try
            {
                return Task.Run(() =>
                {
                    // Returns the cached value last set by OnConnectionStatusChanged; the terminal
                    // is not contacted. Before any change it is the enum's default value.
                    return connectionStatus;
                });
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "GetConnectionStatusAsync() failed: " + e.Message);

                OnConnectionStatusChanged(ConnectionStatus.Inactive);

                return Task.Run(() =>
                {
                    return ConnectionStatus.Inactive;
                });
            }
        }

        /// <summary>
        /// Method to retrieve the features of the plugin.
        /// </summary>
        /// <returns>async List<InterfaceTypes></returns>
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");

            // Return implemented interfaces
            return await InterfaceService.GetTypesAsync(this);
        }

        /// <summary>
        /// This method is optional and is intended to be used by POS.
        /// Retrieve information about the plugin and its connection to accessory like: manufacturer, SW version etc.
        /// </summary>
        /// <returns>Dictionary<EAMProperties<string, string>async ></returns>
        public async Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPropertiesAsync()");

            return await Task.Run(() =>
            {
                var properties = new Dictionary<EAMProperties, string>();

                return properties;
            });
        }

        /// <summary>
        /// Method to get the PluginSettings
        /// </summary>
        /// <returns>PluginSettings which is the plugin settings object stack.</returns>
        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetSettings()");

            return settingsService;
        }

        /// <summary>
        /// Method to SetLogService from LS Pay.
        /// </summary>
        /// <param name="logService">Log service object from LS Pay.</param>
        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.INFO, "SetLogService()");
            this.PluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// This method is callback to be called when the EAM component should inform about a connection status change.
        /// for example when the accessory gets disconnected
        /// </summary>
        /// <param name="status"></param>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // The event fires only on a real change, so repeating the same status is ignored. The
            // field is assigned before Invoke, so handlers that query the status see the new
            // value.
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.WARNING, "Connection status changed to: " + status.ToString());

                // Update connection status
                connectionStatus = status;

                // Call call back if not null
                ConnectionStatusChanged?.Invoke(status);
            }
        }


        /// <summary>
        /// Called when the point of sale wants to pair with the terminal/EFT device
        /// </summary>
        /// <param name="pairingCode">Pairing code provided by user</param>
        /// <returns>Whether the pairing succeeded</returns>
        public async Task<bool> PairDeviceAsync(string pairingCode)
        {
            PluginLogger.Log(LoggingLevel.INFO, "PairDeviceAsync()");

            try
            {
                // Fresh handlers are created per call; no request state carries over between
                // pairings.
                var requestHandler = new RequestHandler(this);
                var _responseHandler = new ResponseHandler(this);

                var message = requestHandler.CreatePairRequest(pairingCode);

                var response = await this.dal.Send(this.settingsService, message);

                // Any non-200 reply returns false, leaving the stored token and the connection
                // status untouched.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return false;
                }

                // The token is saved before the status becomes Active. An exception here leaves
                // both unchanged.
                var authToken = _responseHandler.ProcessPairResponse(response);

                PluginLogger.Log(LoggingLevel.INFO, "AuthToken received");
                // Overwrites any earlier token, so re-pairing replaces it.
                this.keyValueStoreService.AddOrUpdateString(SettingType.ApiToken.ToString(), authToken);

                PluginLogger.Log(LoggingLevel.WARNING, string.Format("Terminal paired successfully"));
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return true;
            }
            catch (EngineException)
            {
                // EngineException passes through unchanged. Every other exception is wrapped as
                // EFTException Unknown, with the original as the inner exception.
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.FATAL, "Error in PairDevice: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not pair with the terminal", e);
            }
        }

        public Task<bool> IsPairedAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "IsPaired()");

            try
            {
                // A stored empty string counts as unpaired. Any non-empty token is reported as
                // paired without contacting the terminal.
                if (this.keyValueStoreService.GetString(SettingType.ApiToken.ToString()) == string.Empty)
                {
                    PluginLogger.Log(LoggingLevel.INFO, "No Auth Token present, please perform pair");
                    return Task.Run(() => { return false; });
                }

                PluginLogger.Log(LoggingLevel.INFO, "Terminal is paired");
                return Task.Run(() => { return true; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.FATAL, "Error in IsPairedAsync: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get pair status", e);
            }
        }

        public Task<bool> UnpairDeviceAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "UnpairDeviceAsync()");

            try
            {
                // Unpairing writes an empty string rather than removing the key, which matches the
                // empty-string checks in InitAsync and IsPairedAsync. The status becomes Inactive
                // only when the write reports success.
                if (this.keyValueStoreService.AddOrUpdateString(SettingType.ApiToken.ToString(), string.Empty))
                {
                    PluginLogger.Log(LoggingLevel.INFO, "Auth Token has been cleard, terminal no longer paired");
                    OnConnectionStatusChanged(ConnectionStatus.Inactive);
                    return Task.Run(() => { return true; });
                }

                PluginLogger.Log(LoggingLevel.INFO, "Something went wrong clearing the auth token");
                return Task.Run(() => { return false; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.FATAL, "Error in UnpairDeviceAync: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not unpair the terminal", e);
            }
        }
    }
}
