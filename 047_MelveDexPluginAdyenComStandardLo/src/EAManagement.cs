/*
 * Manages the lifecycle and health of one local Adyen terminal connection and hands out EFT and
 * printer objects that share its data access layer. Construction registers the plugin and shared
 * settings and creates the DAL. InitAsync opens the connection and pings, while PingService checks
 * the terminal with a diagnostics call and restarts the connection once when that call returns
 * false. Connection state lives in one field, updated only through OnConnectionStatusChanged,
 * which raises ConnectionStatusChanged just when the value actually changes.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Standard.Local.Services;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.EAM.Printer;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.AdyenCom.Standard.Local
{
    public class EAManagement : IEAManagement, IPrinter
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly Switch.DAL.IDAL _dal;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// The id makes the settings store name unique per plugin instance, e.g. id 2 gives
        /// MelveDex.Plugin.AdyenLocal-2.
        /// </summary>
        public EAManagement(string id)
            : this(settingsService: new SettingsService($"MelveDex.Plugin.AdyenLocal-{id}"), pluginLogger: new PluginLogger())
        {
        }
        /// <summary>
        /// Starts as UnInitialised, so the first Active or Undefined report always raises the
        /// event.
        /// </summary>
        private ConnectionStatus _connectionStatus = ConnectionStatus.UnInitialised;

        /// <summary>
        /// Registers the local plugin settings and then the shared Switch settings on the same
        /// store the DAL later reads from.
        /// </summary>
        internal EAManagement(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            Settings.CreateSettings(settingsService);
            new Switch.Settings(settingsService).CreateSettings();
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _dal = new DAL(pluginLogger, settingsService);
        }

        /// <summary>
        /// Runs the constructor above and then replaces the DAL it created with the supplied one,
        /// so every EFT and printer service handed out uses the supplied DAL.
        /// </summary>
        internal EAManagement(ISettingsService settingsService, IPluginLogger pluginLogger, Switch.DAL.IDAL dal)
            : this(settingsService, pluginLogger)
        {
            _dal = dal;
        }

        /// <summary>
        /// Any exception from PingService is logged and reported as Undefined instead of being
        /// thrown; the returned value is the stored state after any event has been raised.
        /// </summary>
        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, $"GetConnectionStatusAsync()");

                await PingService();
                OnConnectionStatusChanged(ConnectionStatus.Active);
                
                return (_connectionStatus);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not get connection status: " + e);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return (_connectionStatus);
            }
        }

        /// <summary>
        /// Each call creates a new EFT, but all of them share this instance's DAL and so act on the
        /// same connection.
        /// </summary>
        public IEFT GetEFT()
        {
            return new EFT(this, _dal, _pluginLogger, new SettingValidationService(_pluginLogger));
        }

        /// <summary>
        /// Failures are logged and set the status to Undefined but are not rethrown, so callers
        /// learn of them only through the status or the event.
        /// </summary>
        public async Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"InitAsync()");

            try
            {
                _dal.InitializeConnection();
                await PingService();
            }
            catch (Exception e)
            {               
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to Initialize the connection: " + e.Message);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
        }

        /// <summary>
        /// The status becomes Undefined before the DAL closes, so listeners hear of the disconnect
        /// even if closing throws.
        /// </summary>
        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"TerminateAsync()");
            OnConnectionStatusChanged(ConnectionStatus.Undefined);
            _dal.CloseConnection();
            return Task.CompletedTask;
        }

        public async Task PingService()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"Ping()");

            try
            {
                // The diagnostics call targets the terminal ID from settings; true means the
                // terminal answered.
                if (await _dal.DiagnosticsAsync(_settingsService.GetValueString(SettingType.TerminalID)))
                {
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                    return;
                }

                // Doesn't look like the terminal has a closed connection so we try the close and initialize throughout this method
                // try Close
                await TerminateAsync();
                
                // try Initialize
                await InitAsync();

                // test communication
                if (await _dal.DiagnosticsAsync(_settingsService.GetValueString(SettingType.TerminalID)))
                {
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                    return;
                }

                // We all tried and could not communicate with the terminal.
                OnConnectionStatusChanged(ConnectionStatus.Undefined);                
            }
            catch (Exception e)
            {
                // Any failure, including one from the restart steps, is logged and wrapped as
                // CommunicationFailure with the original as inner exception.
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal", e);
            }
        }

        private void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Duplicate reports are dropped, e.g. repeated Active results from successive pings
            // raise the event only once.
            if (status == _connectionStatus)
                return;

            _pluginLogger.Log(LoggingLevel.DEBUG, "Connection status changed to: " + status.ToString());

            _connectionStatus = status;
            ConnectionStatusChanged?.Invoke(status);
        }

        public IPrinterService GetPrinterService()
        {
            // The settings store is fetched through GetSettingsService, so each call also writes
            // an INFO log line.
            return new PrinterService(_dal, GetSettingsService(), _pluginLogger);
        }

        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetSettings()");
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.SetLogService(logService);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetPluginFeaturesAsync()");

            return await InterfaceService.GetTypesAsync(this);
        }
    }
}
