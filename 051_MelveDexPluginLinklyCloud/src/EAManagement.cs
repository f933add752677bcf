/*
 * Links the POS to a cloud terminal service. EAManagement keeps per-instance settings, a key-value
 * store and a DAL. It pairs by storing a secret returned for a pairing code, then trades that
 * secret for an API token, which it caches. PrinterService uses EAManagement's token, settings and
 * DAL to send reprint requests, either for the last receipt or for a given transaction id.
 * Reprints call GetTokenAsync first, which fails with DevicePairingNeeded until PairDeviceAsync
 * has stored a secret. EngineException passes through unchanged, while other failures are logged
 * and wrapped in EAException.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Linkly.Cloud.Dal;
using MelveDex.Plugin.Linkly.Cloud.Model.Request;
using MelveDex.Plugin.Linkly.Cloud.Model.Response;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Linkly.Cloud
{
    /// <summary>
    /// Keeps no connection state of its own: each reprint reads the settings, the DAL and the token
    /// from the EAManagement passed in.
    /// </summary>
    public class PrinterService : IReprintLast, IReprint, IPrinterService, IReprintReceipt
    {
        private readonly RequestConstructor requestConstructor;
        private readonly EAManagement eaManagement;
        /// <summary>
        /// The accessors are empty, so handlers added here are not kept and subscribers get no
        /// calls.
        /// </summary>
        public event PrintingStatus PrintingEvent
        {
            add
            {
            }
            remove
            {
            }
        }
        private readonly PluginLogger _pluginLogger;
        public PrinterService(EAManagement eam, PluginLogger pluginLogger)
        {
            eaManagement = eam;
            requestConstructor = new RequestConstructor();
            _pluginLogger = pluginLogger;
        }

        public async Task PrintAsync() 
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "Reprint()");
            try
            {
                // Fetching the token first means an unpaired device fails here, before any reprint
                // request is built.
                var token = await eaManagement.GetTokenAsync();
                // One GUID goes both into the request body and into the DAL call, so both carry
                // the same identifier.
                var uid = Guid.NewGuid();
                // An empty transaction id is what sets this overload, the last receipt, apart from
                // the one taking an id.
                var request = requestConstructor.CreateReprintRequest(eaManagement.settingsService, uid.ToString(), "", token);
                var result = await eaManagement.dal.ProcessReprintRequestAsync(request, uid.ToString(), token);
                // A malformed response makes this throw, and the general catch below turns that
                // into an EAException.
                var printerServiceResult = JsonConvert.DeserializeObject<ReprintResponse>(result);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Reprint() Exception occurred: " + ex);
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not reprint the last receipt", ex);
            }
        }

        public async Task PrintAsync(TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "Reprint()");
            try
            {
                // If the id is null or empty, the method returns without sending anything. A null
                // ids argument throws inside the try and comes out wrapped as an EAException.
                if (!string.IsNullOrEmpty(ids.TransactionId))
                {
                    var token = await eaManagement.GetTokenAsync();
                    var uid = Guid.NewGuid();
                    var request = requestConstructor.CreateReprintRequest(eaManagement.settingsService, uid.ToString(), ids.TransactionId, token);
                    var result = await eaManagement.dal.ProcessReprintRequestAsync(request, uid.ToString(), token);
                    var printerServiceResult = JsonConvert.DeserializeObject<ReprintResponse>(result);
                }
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Reprint() Exception occurred: " + ex);
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not reprint the receipt", ex);
            }
        }
    }

    /// <summary>
    /// Owns the state that the printer and EFT objects share: the settings, the key-value store
    /// holding the secret and token, the DAL and the in-memory token expiry.
    /// </summary>
    public class EAManagement : IEAManagement, IPairOnPOS, IPair, IPrinter
    {
        internal ISettingsService settingsService;
        internal KeyValueStoreService keyValueStoreService;
        private ConnectionStatus _connectionStatus;
        public event ConnectionStatusChanged ConnectionStatusChanged;
        /// <summary>
        /// Created lazily so the constructor can pass a logger to Settings and DAL before anything
        /// else exists. SetLogService later configures this same instance.
        /// </summary>
        internal PluginLogger PluginLogger
        {
            get
            {
                if(_pluginLogger == null)
                {
                    _pluginLogger = new PluginLogger();
                }
                return _pluginLogger;
            }
        }
        internal DAL dal;
        private readonly RequestConstructor requestConstructor;
        /// <summary>
        /// Kept only in memory. After a restart it is MinValue, so a stored token counts as expired
        /// and is fetched again.
        /// </summary>
        private DateTime tokenValidDatetime;
        private PluginLogger _pluginLogger;

        public EAManagement(string id)
        {
            // The settings and the store use the same name prefix plus id, so each plugin instance
            // keeps its own secret and token.
            settingsService = new Settings(PluginLogger).CreateSettings(new SettingsService("MelveDex.Plugin.Linkly-" + id));
            keyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.Linkly-" + id);
            // Built after the settings, since DAL receives this object and may read them.
            dal = new DAL(this, PluginLogger);
            requestConstructor = new RequestConstructor();
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Listeners hear of real changes only; reporting the same status again does nothing.
            if (status != _connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status.ToString());
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
            await Task.Run(() =>
            {
                PluginLogger.Log(LoggingLevel.DEBUG, "Initialization finished, pair with device if needed. Cloud connected devices only need one pair to be active.");
                // Setting MinValue forces the next GetTokenAsync to request a new token even if
                // one is stored.
                tokenValidDatetime = DateTime.MinValue;
            });
        }

        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");
            await Task.Run(() =>
            {
            });
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");
            return await Task.Run(() =>
            {
                PluginLogger.Log(LoggingLevel.DEBUG, "Connection status: " + _connectionStatus.ToString());
                return _connectionStatus;
            });
        }

        public IEFT GetEFT()
        {
            return new EFT(this);
        }

        public ISettingsService GetSettingsService()
        {
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.SetLogService(logService);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        #region Pairing (IPairOnPOS)

        public async Task<bool> IsPairedAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "IsPaired()");
            return await Task.Run(() =>
            {
                // Paired means only that a non-empty secret is stored; the token is not checked.
                return !string.IsNullOrEmpty(keyValueStoreService.GetString(SettingType.Secret.ToString(), ""));
            });
        }

        public async Task<bool> PairDeviceAsync(string pairingCode)
        {
            PluginLogger.Log(LoggingLevel.TRACE, "PairDeviceAsync()");
            var request = requestConstructor.CreatePairRequest(settingsService, pairingCode);

            try
            {
                var result = await dal.ProcessPairRequestAsync(request);
                var pairingResult = JsonConvert.DeserializeObject<PairResponse>(result);

                // A missing or blank secret leaves the stored values untouched and falls through
                // to return false.
                if (!string.IsNullOrWhiteSpace(pairingResult.Secret))
                {
                    keyValueStoreService.AddOrUpdateString(SettingType.Secret.ToString(), pairingResult.Secret);
                    // Clearing the token makes the next GetTokenAsync fetch one with the new
                    // secret, whatever the cached expiry says.
                    keyValueStoreService.AddOrUpdateString(SettingType.ApiToken.ToString(), string.Empty);
                    PluginLogger.Log(LoggingLevel.INFO, string.Format("Device paired successfully"));
                    // Raises ConnectionStatusChanged only if the status was not already Active.
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                    return true;
                }
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.FATAL, "PairDeviceAsync exception: " + ex);
                throw new EAException(EAException.EAErrorCode.PairingError, "Could not pair with the terminal", ex);
            }

            // Reached when the response parsed but held no usable secret.
            return false;
        }

        public Task<bool> UnpairDeviceAsync()
        {
            PluginLogger.Log(LoggingLevel.FATAL, "UnpairDeviceAsync is not supported by Linkly");
            throw new EAException(EAException.EAErrorCode.NotSupported, "UnpairDeviceAsync is not supported by Linkly");
        }
        #endregion Pairing (IPairOnPOS)

        #region Printing on POS (IPrinter)

        public IPrinterService GetPrinterService()
        {
            return new PrinterService(this, PluginLogger);
        }

        #endregion Printing on POS (IPrinter)

        #region Private Methods

        internal async Task<string> GetTokenAsync()
        {
            try
            {
                PluginLogger.Log(LoggingLevel.TRACE, "GetTokenAsync()");
                // Each token request needs the secret, so without it nothing further is tried.
                if (string.IsNullOrEmpty(keyValueStoreService.GetString(SettingType.Secret.ToString(), "")))
                {
                    PluginLogger.Log(LoggingLevel.FATAL, "Terminal pairing is required");
                    throw new EAException(EAException.EAErrorCode.DevicePairingNeeded, "Terminal pairing is required");
                }

                if(!string.IsNullOrEmpty(keyValueStoreService.GetString(SettingType.ApiToken.ToString(), "")))
                {
                    // The cached token is reused only while at least five minutes of validity
                    // remain. For example, a 600-second expiry is reused for about five minutes
                    // and then refreshed.
                    if ((tokenValidDatetime - DateTime.Now).TotalMinutes >= 5)
                    {
                        PluginLogger.Log(LoggingLevel.DEBUG, string.Format("Get new token successful, valid until {0}", tokenValidDatetime));
                        return keyValueStoreService.GetString(SettingType.ApiToken.ToString(), "");
                    }
                }

                PluginLogger.Log(LoggingLevel.DEBUG, "No existing valid token found. Retrieving new token.");
                var request = requestConstructor.CreateTokenRequest(settingsService, keyValueStoreService.GetString(SettingType.Secret.ToString(), ""));
                var response = await dal.ProcessTokenRequestAsync(request);
                var tokenResult = JsonConvert.DeserializeObject<TokenResponse>(response);
                int expirySeconds = 0;
                // If parsing fails, expirySeconds stays 0, so the expiry equals now and the next
                // call fetches a new token.
                int.TryParse(tokenResult.ExpirySeconds, out expirySeconds);
                keyValueStoreService.AddOrUpdateString(SettingType.ApiToken.ToString(), tokenResult.Token);
                tokenValidDatetime = DateTime.Now.AddSeconds(expirySeconds);
                PluginLogger.Log(LoggingLevel.DEBUG, string.Format("Get new token successful, valid until {0}", tokenValidDatetime));
                // Returns the value read back from the store, which is the same place later calls
                // read from.
                return keyValueStoreService.GetString(SettingType.ApiToken.ToString(), "");
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.FATAL, "GetTokenAsync exception: " + ex);
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not get token", ex);
            }
        }

        #endregion Private Methods
    }
}
