/*
 * Connects the host to a payment terminal through a DAL object and reports that link's state back
 * as ConnectionStatus values. The constructor builds an id-specific settings service and tries to
 * create the DAL, and InitAsync creates it again if that failed. InitAsync then opens the
 * connection and, when the link is not Active, starts a background status check. Every status
 * report goes through OnConnectionStatusChanged, which keeps the last status and raises the event
 * only when the status changes. GetEFT hands this instance to each new EFT, which uses the same
 * DAL and logger.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;


namespace MelveDex.Plugin.Nets.Standard
{
    public class EAManagement : IEAManagement, IProperties
    {

        /// <summary>
        /// Built in the constructor from a name that ends in the id, so instances made with
        /// different ids get separate settings services. The same object is passed to the DAL and
        /// returned by GetSettingsService.
        /// </summary>
        public ISettingsService settingsService;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Stays null if the constructor's DAL creation throws. InitAsync creates it again,
        /// TerminateAsync skips closing while it is null, and EFT subscribes to its events only
        /// when it is set.
        /// </summary>
        public DAL dal = null;
        private PluginLogger _pluginLogger;

        /// <summary>
        /// Created on first use, so it works before SetLogService is called. The same instance is
        /// shared with every EFT created by GetEFT.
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

        /// <summary>
        /// Starts as UnInitialised so the first real status reported always differs and fires the event.
        /// </summary>
        protected ConnectionStatus connectionStatus = ConnectionStatus.UnInitialised;

        public EAManagement(string id)
        {
            settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.Nets-" + id));
            try
            {
                // A failure here is only logged, so construction still succeeds and dal is left
                // null.
                dal = new DAL(settingsService, PluginLogger);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Exception when initationg the DAL");
                PluginLogger.Log(LoggingLevel.INFO, e.Message);
            }
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            try
            {
                PluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetConnectionStatusAsync)}()");
                // If dal is null or the probe throws, the catch below sets and returns Inactive
                // instead of passing the exception on.
                if (await dal.IsOpenAsync())
                {
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                }
                else
                {
                    OnConnectionStatusChanged(ConnectionStatus.Inactive);
                }
                return connectionStatus;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Exception when getting connection status e: " + ex);
                OnConnectionStatusChanged(ConnectionStatus.Inactive);
                // Any probe failure counts as Inactive rather than surfacing to the caller.
                return ConnectionStatus.Inactive;
            }
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
            return new EFT(this);
        }


        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetPluginFeaturesAsync)}()");

            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");

            return settingsService;
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, $"{nameof(InitAsync)}()");
            PluginLogger.Log(LoggingLevel.TRACE, "Plugin: Nets");

            try
            {
                int port = settingsService.GetValueInt(SettingType.MainPort);

                // Only creates the DAL when the constructor could not. A failure here is rethrown,
                // then logged by the outer catch, so InitAsync itself never throws.
                if (dal == null)
                {
                    try
                    {
                        dal = new DAL(settingsService, PluginLogger);
                    }
                    catch (Exception)
                    {
                        PluginLogger.Log(LoggingLevel.ERROR, "Exception when initationg the DAL");
                        throw;
                    }
                }

                await dal.InitializeConnection();

                // The terminal's own status goes through the change check first. For example, the
                // first call after construction always differs from UnInitialised, so it raises
                // the event.
                OnConnectionStatusChanged(dal.GetTerminalStatus());

                // If connection status is not equals to connected then reconnect to terminal
                if (!connectionStatus.Equals(ConnectionStatus.Active))
                {
                    // Started without being awaited, so InitAsync can finish while the status
                    // check is still running.
                    ReconnectToTerminal();
                }
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Unable to Initalize connection: " + e);
            }
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.TRACE, $"{nameof(SetLogService)}()");

            PluginLogger.SetLogService(logService);
        }

        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, $"{nameof(TerminateAsync)}()");

            // Waits for the close to finish. With no DAL there is nothing to close, and the task
            // completes at once.
            await Task.Run(async () =>
            {
                if (dal != null)
                {
                    await dal.CloseConnectionAsync();
                }
            });

        }

        public Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {

            PluginLogger.Log(LoggingLevel.DEBUG, "GetPropertiesAsync()");
            PluginLogger.Log(LoggingLevel.WARNING, "GetProperties is not supported in Nets PSAM");

            throw new EAException(EAException.EAErrorCode.NotSupported, "GetProperties is not supported in Nets PSAM");
        }

        public async Task SetPropertyAsync(EAMProperties property, string value)
        {
            PluginLogger.Log(LoggingLevel.TRACE, $"{nameof(SetPropertyAsync)}()");
            PluginLogger.Log(LoggingLevel.DEBUG, $"Property:{property}");

            // EAMProperties.DateTime is the only property acted on; any other property is logged and ignored
            // without an error, and the value is never used.
            if (property.Equals(EAMProperties.DateTime))
            {
                await dal.ClockSync();
            }
            else
            {
                PluginLogger.Log(LoggingLevel.WARNING, $"Nets PSAM does not support this property '{property}'");
            }
        }

        /// <summary>
        /// Used both inside this class and from outside. A status equal to the stored one does
        /// nothing, so repeated Active reports raise ConnectionStatusChanged only once.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            PluginLogger.Log(LoggingLevel.TRACE, $"{nameof(OnConnectionStatusChanged)}()");
            if (connectionStatus != status)
            {
                connectionStatus = status;
                PluginLogger.Log(LoggingLevel.DEBUG, $"Connection status changed to {status} ");
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        /// <summary>
        /// Runs on a thread-pool task that nobody awaits, so its result and any exception are not
        /// seen by the caller.
        /// </summary>
        private void ReconnectToTerminal()
        {
            Task.Run(async () =>
            {
                if (dal != null)
                {
                    // The result of the open check is discarded. The status reported afterwards
                    // comes from GetTerminalStatus.
                    await dal.IsOpenAsync();
                    OnConnectionStatusChanged(dal.GetTerminalStatus());
                }
            });
        }
    }
}
