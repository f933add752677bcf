/*
 * Manages one payment plugin instance. It builds settings and key/value storage per instance id,
 * hands out EFT objects for transactions, and tracks a connection status that it broadcasts
 * through ConnectionStatusChanged. It also runs a device-code pairing flow. Pairing state lives
 * only in the key/value store, so PairDeviceAsync, IsPairedAsync and UnpairDeviceAsync agree only
 * through shared key names. ResponseHandler reports HTTP results back through
 * OnConnectionStatusChanged, which drops repeated values before raising the event. The
 * verification link reaches the host only through PairingCodeCreated.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Rennerix.Responses;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Rennerix
{
    public class EAManagement : IEAManagement, IPair, IPairOnTerminal
    {
        internal Authentication AccessTokenInfo;
        internal KeyValueStoreService KeyValueStoreService;
        internal EFT Eft;
        internal IAuthenticationService _authenticationService;

        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private PluginLogger _pluginLogger;

        /// <summary>
        /// Backed by the key/value store rather than a field, so every read and write goes to
        /// storage under the same "deviceCode" key that IsPairedAsync and UnpairDeviceAsync use.
        /// </summary>
        private string _deviceCode
        {
            get => KeyValueStoreService.GetString("deviceCode", string.Empty);
            set => KeyValueStoreService.AddOrUpdateString("deviceCode", value);
        }

        /// <summary>
        /// Stored as a bool under the key that IsPairedAsync checks and UnpairDeviceAsync removes;
        /// a missing entry reads as false here.
        /// </summary>
        private bool _deviceCodeHasBeenAuthenticated
        {
            get => KeyValueStoreService.GetBool("deviceCodeHasBeenAuthenticated", false);
            set => KeyValueStoreService.AddOrUpdateBool("deviceCodeHasBeenAuthenticated", value);
        }

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public event PairingEventHandler PairingCodeCreated;

        /// <summary>
        /// Creates a logger only if none exists; the constructor already assigns one, so on a
        /// constructed instance this returns that same logger, which ResponseHandler borrows.
        /// </summary>
        internal PluginLogger PluginLogger => _pluginLogger ?? (_pluginLogger = new PluginLogger());

        /// <summary>
        /// The id suffixes both the settings name and the key/value store name, so instances with
        /// different ids keep separate pairing state; Eft and the authentication service both
        /// receive this instance and the shared logger.
        /// </summary>
        public EAManagement(string id)
        {
            _settingsService = Settings.CreateSettings(new SettingsService(" MelveDex.Plugin.Rennerix-" + id));
            _pluginLogger = new PluginLogger();
            KeyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.Rennerix-" + id);
            Eft = new EFT(this, _pluginLogger);
            _authenticationService = new AuthenticationService(this, _pluginLogger);
        }

        public async Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(InitAsync) + "()");
            _pluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.Rennerix");
        }

        /// <summary>
        /// Reports UnInitialised in both paths. The catch is reached only if an event handler
        /// throws, and after logging it still returns a completed task.
        /// </summary>
        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(TerminateAsync) + "()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.WARNING, "Something failed in Terminate: " + e);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Each call builds a fresh EFT bound to this instance and logger, separate from the Eft
        /// field set in the constructor.
        /// </summary>
        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(GetEFT) + "()");

            return new EFT(this, _pluginLogger);
        }

        /// <summary>
        /// Contacts nothing: it marks the status Active, raising the event only if the status
        /// changed, and returns Active. The Undefined branch runs only if an event handler throws.
        /// </summary>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(GetConnectionStatusAsync) + "()");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => { return ConnectionStatus.Active; });
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, nameof(GetConnectionStatusAsync) + "() failed: " + e);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => { return ConnectionStatus.Undefined; });
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(GetPluginFeaturesAsync) + "()");

            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetSettings()");

            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(SetLogService) + "()");

            _pluginLogger.SetLogService(logService);
        }
	    /// <summary>
	    /// Raises ConnectionStatusChanged only on a real change. _connectionStatus starts at the
	    /// enum's default value, so a first call with that value raises nothing, and Active
	    /// followed by Active raises once.
	    /// </summary>
	    public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Connection status changed to: {status}");
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
	
	    #region IPair

	    /// <summary>
	    /// Returns true at once when IsPairedAsync finds stored pairing. Otherwise it requests a
	    /// device code, stores the code and the authenticated flag, and publishes the complete
	    /// verification URL to the host. It then awaits the token exchange for that same code.
	    /// </summary>
	    public async Task<bool> PairDeviceAsync()
        {
            if (await IsPairedAsync())
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Device already paired");
                return await Task.FromResult(true);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Pairing device");

            Login assignDeviceRequest = await _authenticationService.AssignDeviceCodeAsync();

            // Both entries are written before the token request runs, so they are already in
            // storage while the exchange is pending.
            _deviceCode = assignDeviceRequest.DeviceCode;
            _deviceCodeHasBeenAuthenticated = true;

            PairingCodeCreated(assignDeviceRequest.VerificationUrlComplete);

            await _authenticationService.AssignTokenAsync(_deviceCode);
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Paired means all three entries are non-empty: device code, access token and the
        /// authenticated flag. This class writes only the code and the flag, so a true result also
        /// depends on an access token entry stored by other code.
        /// </summary>
        public Task<bool> IsPairedAsync()
        {
            string deviceCode = KeyValueStoreService.GetString("deviceCode", string.Empty);
            string accessToken = KeyValueStoreService.GetString("rennerixAccessToken", string.Empty);
            string deviceCodeHasBeenAuthenticated = KeyValueStoreService.GetString("deviceCodeHasBeenAuthenticated", string.Empty);

            if (!string.IsNullOrEmpty(deviceCode) &&  !string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(deviceCodeHasBeenAuthenticated))
            {
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }

        /// <summary>
        /// Removes the three entries IsPairedAsync checks, plus the refresh token entry. Storage
        /// errors are logged and reported as false rather than thrown.
        /// </summary>
        public Task<bool> UnpairDeviceAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Unpair device - clearing KeyValueStore");
            try
            {
                List<string> itemsToRemove = new List<string>
                {
                    "deviceCode",
                    "deviceCodeHasBeenAuthenticated",
                    "rennerixAccessToken",
                    "rennerixRefreshToken"
                };

                KeyValueStoreService.ClearValues(itemsToRemove);
                
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error unpairing device: " + ex.Message);
                return Task.FromResult(false);
            }
        }

        #endregion
    }
}
