/*
 * Connects a Moneris payment terminal plugin to the host's accessory-management interfaces. The
 * constructor builds one shared set of logger, settings, recovery vault, validation, data access
 * and services, all keyed by the instance id, and every public method reuses it. The
 * connectionStatus field is the only pairing state. Init, pair, unpair and terminate move it
 * between Active and UnInitialised through OnConnectionStatusChanged. Pair, unpair and update log
 * failures, rethrow EngineException unchanged and wrap any other exception in an EAException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Moneris.Standard
{
    public class EAManagement : IEAManagement, IExternalConfiguration, IPairOnPOS, IPair
    {
        private readonly EAMService _eamService;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IRecoveryVaultService _recoveryVaultService;
        private readonly IDataValidationService _validationService;
        private readonly IDal _dal;
        private readonly EFTService _eftService;
        private readonly GiftCardService _giftCardService;
        /// <summary>
        /// Holds the last status passed to OnConnectionStatusChanged, and until the first call it
        /// is the enum's default value; IsPairedAsync and GetConnectionStatusAsync only read this
        /// field.
        /// </summary>
        private ConnectionStatus connectionStatus;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// The settings store and the key-value store get the same name built from the id, so id
        /// "2" gives "MelveDex.Plugin.Moneris-2" for both. Construction order matters: _dal needs
        /// validation and settings, and the EFT and gift card services need _dal.
        /// </summary>
        public EAManagement(string id)
        {
            _pluginLogger = new PluginLogger();
            _settingsService = new Settings(_pluginLogger).CreateSettings(new SettingsService("MelveDex.Plugin.Moneris-" + id));
            _recoveryVaultService = new RecoveryVaultService(new KeyValueStoreService("MelveDex.Plugin.Moneris-" + id));
            _validationService = new DataValidationService(_pluginLogger);
            _dal = new Dal(_validationService, _settingsService, _pluginLogger);
            _eamService = new EAMService(_dal);
            _eftService = new EFTService(_dal, _recoveryVaultService);
            _giftCardService = new GiftCardService(_dal, _eftService, _settingsService, _pluginLogger);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Repeated reports of the same status are dropped, so calling InitAsync twice raises
            // Active only once.
            if (status != connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "Connection status changed to: " + status);
                connectionStatus = status;
                // The field is set before the event is raised, so a handler that calls
                // GetConnectionStatusAsync already sees the new status.
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        public async Task<bool> IsPairedAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "IsPaired()");
            // Paired simply means the status is Active, which InitAsync sets even when no pairing
            // call has been made.
            return await Task.Run(() =>
            {
                return connectionStatus.Equals(ConnectionStatus.Active);
            });
        }

        // Perform any cold initialisation here, return when done
        public async Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "InitAsync()");

            // Need initialize the tip option configurations.
            _pluginLogger.Log(LoggingLevel.TRACE, "Set tip option configurations.");

            // Tip enablement is set on every init, before any gift card setup.
            await _eamService.SetTipEnablement(new RequestHandler(_settingsService, _pluginLogger));

            // Need initialize the gift card configurations.
            if (!string.IsNullOrEmpty(_settingsService.GetValueString(SettingType.GiftAndLoyaltyCardEcrId)))
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Initializing GiftCard configurations.");
                // Gift card setup runs only when a gift and loyalty ECR id is configured; a null
                // or empty setting skips it.
                await _giftCardService.InitializeAsync(new GiftCardRequest());
            }

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Initialization finished, pair with device if needed. Cloud connected devices only need one pair to be active.");
                // Active is reported as soon as setup finishes, with no device pairing. If tip or
                // gift card setup throws, execution never reaches this point and the status stays
                // as it was.
                OnConnectionStatusChanged(ConnectionStatus.Active);
            });
        }

        // Perform any terminating activity here
        public async Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");
            await Task.Run(() =>
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
            });
        }

        //Handle pairing/unpairing as needed
        public async Task<bool> PairDeviceAsync(string pairingCode)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PairDeviceAsync()");
            try
            {
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                // The status changes only when the service reports success. A false result falls
                // through to return false and leaves the status untouched.
                if (await _eamService.PairDeviceAsync(requestHandler, pairingCode))
                {
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                    return true;
                }
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, string.Format("PairDeviceAsync: {0}", ex.Message));
                // EngineException is rethrown as is, so its details reach the caller. Any other
                // exception becomes a PairingError with a generic message, and its own message
                // survives only in the log.
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, string.Format("PairDeviceAsync: {0}", ex.Message));
                throw new EAException(EAException.EAErrorCode.PairingError, "Could not pair with the terminal");
            }
            return false;
        }

        public async Task<bool> UnpairDeviceAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "UnpairDeviceAsync()");

            try
            {
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);

                if (await _eamService.UnPairDeviceAsync(requestHandler))
                {
                    // A successful unpair sets UnInitialised, the same status that TerminateAsync
                    // sets.
                    OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                    return true;
                }

            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, string.Format("UnpairDeviceAsync: {0}", ex.Message));
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, string.Format("UnpairDeviceAsync: {0}", ex.Message));
                throw new EAException(EAException.EAErrorCode.PairingError, "Could not unpair the terminal");
            }
            return false;
        }

        public async Task UpdateAsync(Configuration config)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "UpdateSetting()");
            try
            {
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                // With no config (the service passes none) the update is the plain terminal update.
                config = config ?? new Configuration { terminalAction = TerminalAction.Update };

                // terminalAction holds one value, so at most one of these two branches runs. Any
                // other action does nothing and still completes without error.
                if (config.terminalAction == TerminalAction.Update)
                {
                    await _eamService.UpdateAsync(requestHandler);
                }

                if (config.terminalAction == TerminalAction.Init)
                {
                    await _eamService.InitTerminalAsync(requestHandler);
                }


            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, string.Format("UpdateAsync: {0}", ex.Message));
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, string.Format("UpdateAsync: {0}", ex.Message));
                // Non-engine failures here map to the Unknown code, while pair and unpair map them
                // to PairingError.
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not update the terminal");
            }
        }

        //Return current connection status as paired/connected/disconnected
        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
            return await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Connection status: " + connectionStatus);
                return connectionStatus;
            });
        }

        //Return supported plugin features
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");
            // Passes this instance, so the feature list is worked out from this object.
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            // The same logger object is held by every service built in the constructor, so this
            // call affects the logger they all share.
            _pluginLogger.SetLogService(logService);
        }

        public IEFT GetEFT()
        {
            // Each call builds a new EFT object, but every one of them shares the same data
            // access, recovery vault, settings and logger instances.
            return new EFT(_dal, _validationService, _recoveryVaultService, _settingsService, _pluginLogger);
        }
    }
}
