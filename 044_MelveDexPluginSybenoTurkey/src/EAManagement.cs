using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Sybeno.Turkey.Communication;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Sybeno.Turkey
{
    /// <summary>
    /// Facade for one fiscal terminal. It owns the DAL and the settings, tracks the connection
    /// state, and hands out EFT, printer and line-item services that all share the same DAL.
    /// </summary>
    public class EAManagement : IEAManagement, IPairOnTerminal, IPair, ILineItems, IPrinter, IProperties
    {
        /// <summary>
        /// Starts as CONNECTING. Change it only through OnConnectionStatusChanged so listeners see
        /// every transition.
        /// </summary>
        private ConnectionStatus connectionStatus;
        private readonly ISettingsService settingsService;

        /// <summary>
        /// Stays null until InitAsync runs. Any member that touches the DAL before then fails with
        /// a null reference.
        /// </summary>
        internal DAL DAL;
        private PluginLogger _pluginLogger;

        #region EventHandler
        public event ConnectionStatusChanged ConnectionStatusChanged;
        /// <summary>
        /// The accessors are empty, so subscribers are accepted but never stored, and this event is
        /// never raised.
        /// </summary>
        public event PairingEventHandler PairingCodeCreated
        {
            add { }
            remove { }
        }

        #endregion
        /// <summary>
        /// Created lazily so EFT and the other services reuse the one logger instance. The creation
        /// is not guarded against concurrent first access.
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
            connectionStatus = ConnectionStatus.UnInitialised;
            // The id is part of the store key, so each instance keeps a separate set of settings.
            settingsService = Settings.CreateSettings(new Core.SettingsService("MelveDex.Plugin.Sybeno.Turkey-" + id));
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            try
            {
                // The DAL is built with the COM port read at this moment. PairDeviceAsync reads
                // the setting again when it pairs.
                DAL = new DAL(settingsService.GetValueString(SettingType.MessagePort), PluginLogger);
                // A pairing EAException is logged and turned into DISCONNECTED with a false
                // result. InitAsync therefore completes even when the terminal is unreachable.
                await PairDeviceAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Terminates this instance.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task TerminateAsync()
        {
            await Task.Run(() =>
            {
                PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");

                // Only reports DISCONNECTED. The DAL is neither released nor cleared.
                OnConnectionStatusChanged(ConnectionStatus.Inactive);
            });
        }

        /// <summary>
        /// Returns an instance of the EFT plugin.
        /// </summary>
        /// <returns></returns>
        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            return new EFT(this);
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");

            return await Task.Run(() =>
            {
                // Every status query pings the terminal and may raise ConnectionStatusChanged as a
                // side effect.
                OnConnectionStatusChanged(DAL.Ping() ? ConnectionStatus.Active : ConnectionStatus.Inactive);

                return connectionStatus;
            });
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }


        /// <summary>
        /// Retrieves the properties from the terminal
        /// </summary>
        /// <returns>property, value pairs if properties are found</returns>
        public async Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPropertiesAsync()");

            return await Task.Run(() =>
            {
                try
                {
                    // The only key returned is GET_IP_ADDRESS, and its value is whatever the DAL
                    // reports for the configured department and tax counts.
                    return new Dictionary<EAMProperties, string>()
                    {
                        { EAMProperties.DepartmentTable, DAL.GetProperties(settingsService.GetValueInt(SettingType.DepartmentId), settingsService.GetValueInt(SettingType.TaxOnSubTotalAmount)) },
                    };
                }
                catch (EngineException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Non-engine exceptions are wrapped so callers deal with EngineException only.
                    // The original message is kept.
                    throw new EngineException(ex.Message, ex);
                }
            });
        }
        /// <summary>
        /// Sets a property on the terminal.
        /// Devices such as Pin pads will send the property on to the terminal 
        /// </summary>
        /// <param name="property">Which property to set</param>
        /// <param name="value">The value of the property to set</param>
        public async Task SetPropertyAsync(EAMProperties property, string value)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPropertiesAsync()");

            await Task.Run(() =>
            {
                //only this property is allowed to be set
                try
                {
                    // Any other property is ignored without an error.
                    if (property == EAMProperties.DepartmentTable)
                    {
                        DAL.SetProperties(value, settingsService.GetValueInt(SettingType.DepartmentId), settingsService.GetValueString(SettingType.Password));
                    }
                }
                catch (EngineException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new EngineException(ex.Message, ex);
                }
            });
        }
        #region Interface Implementations
        /// <summary>
        /// Returns the instance of the settings service
        /// </summary>
        /// <returns></returns>
        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return settingsService;
        }
        /// <summary>
        /// LS Pay reviews the log, adjusts the content and saves it in its own log persistence
        /// </summary>
        /// <param name="logService"></param>
        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }



        #endregion

        #region Helper methods
        /// <summary>
        /// Notifies the base of a change in the terminals connection status
        /// </summary>
        /// <param name="status"></param>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // The event fires only on an actual change, so repeated pings with the same result
            // stay silent.
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.WARNING, "Connection status changed to: " + status.ToString());
                connectionStatus = status;
                // Raised on the caller's thread, which for most callers here is a thread-pool
                // thread from Task.Run.
                ConnectionStatusChanged?.Invoke(status);
            }
        }
        /// <summary>
        /// Pairs with the terminal on the configured COM port
        /// </summary>
        /// <returns>true if the terminal was paired</returns>
        public async Task<bool> PairDeviceAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "PairDeviceAsync()");
            try
            {
                await DAL.Pair(settingsService.GetValueString(SettingType.MessagePort));
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return true;
            }
            catch (EAException ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                OnConnectionStatusChanged(ConnectionStatus.Inactive);
                return false;
            }
        }

        /// <summary>
        /// Checks whether the terminal is paired and connected
        /// </summary>
        /// <returns></returns>
        public Task<bool> IsPairedAsync()
        {
            return Task.Run(() =>
            {
                // Requires both the DAL's pairing flag and a CONNECTED status. Either alone yields
                // false.
                return DAL.IsPaired() && connectionStatus.Equals(ConnectionStatus.Active);
            });
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <returns></returns>
        public Task<bool> UnpairDeviceAsync()
        {
            return Task.Run(() =>
            {
                // Nothing is sent to the terminal. The result is true only while the status is not
                // CONNECTED.
                return !connectionStatus.Equals(ConnectionStatus.Active);
            });
        }

        public IPrinterService GetPrinterService()
        {
            // Each call creates a new service bound to the current DAL. Call it after InitAsync.
            return new PrinterService(DAL, this);
        }

        public ILineItemsService GetLineItemsService()
        {
            return new LineItemsService(DAL);
        }
        #endregion
    }
}
