using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.GlobalPayments.PAX.Standard
{
    /// <summary>
    /// The EAManagement class handles the underlying connection with the device (EFT, printer, ect.) and the current state.
    /// </summary>
    public class EAManagement : IEAManagement, IPrinter
    {
        /// <summary>
        /// Holds the registered plugin settings; the EFT class reads merchant, key and connection
        /// values from it on every request.
        /// </summary>
        private readonly ISettingsService settingsService;
        internal DAL DAL;

        /// <summary>
        /// Created lazily so the constructor can hand the logger to Settings before any other
        /// member has run.
        /// </summary>
        private PluginLogger _pluginLogger;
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
        /// Starts as UnInitialised, so the first Active or Undefined status counts as a change and
        /// raises the event.
        /// </summary>
        private ConnectionStatus connectionStatus = ConnectionStatus.UnInitialised;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The settings store key includes the id, so each plugin instance keeps its own
            // terminal settings.
            settingsService = new Settings(PluginLogger).CreateSettings(new SettingsService("globalpaymentsPAX-" + id));
            DAL = new DAL();
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            PluginLogger.Log(LoggingLevel.INFO, "Plugin: [Globalpayments PAX]");

            try
            {
                // Connects only to prove the terminal is reachable, then closes; sessions
                // reconnect later through StartSessionAsync.
                await ConnectAsync();
                await DAL.CloseAsync();
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
        }

        /// <summary>
        /// Reports Active or Undefined, and on failure rethrows as an EAException with the
        /// FailedToConnect code.
        /// </summary>
        internal async Task ConnectAsync()
        {
            try
            {
                await DAL.ConnectAsync(settingsService.GetValueString(SettingType.IPAddress),
                    settingsService.GetValueInt(SettingType.MainPort),
                    settingsService.GetValueInt(SettingType.TimeoutValue), PluginLogger);
                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (Exception ex)
            {
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                PluginLogger.Log(LoggingLevel.ERROR, EAException.EAErrorCode.FailedToConnect + ": " + ex.Message);
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal", ex);
            }
        }

        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");

            await DAL.CloseAsync();
            // Termination reports Undefined rather than UnInitialised, so listeners see the same status
            // as a failed connection.
            OnConnectionStatusChanged(ConnectionStatus.Undefined);
        }

        /// <summary>
        /// The GetEft() returns the EFT interface for the external accessory
        /// </summary>
        /// <returns>Returns a class that has the EFT interface.</returns>
        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            return new EFT(this);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");

            try
            {
                // Returns the cached status only; the terminal is not queried.
                return Task.Run(() => { return connectionStatus; });
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.WARNING, "GetConnectionStatusAsync() failed: " + ex.Message);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => { return ConnectionStatus.Undefined; });
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");

            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetSettings()");
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.INFO, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// The GetPrinterService() returns the printer service of the plugin.
        /// </summary>
        /// <returns>Return the printer service to use the receipt printer</returns>
        public IPrinterService GetPrinterService()
        {
            return new global::GlobalPayments.PAX.Standard.COM.PrinterService(this);
        }

        /// <summary>
        /// Raises ConnectionStatusChanged only when the status really changes, so repeated reports
        /// of the same status stay silent.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.TRACE, "Connection status changed to: " + status.ToString());
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }

    }
}
