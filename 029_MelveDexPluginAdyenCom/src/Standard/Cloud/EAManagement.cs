/*
 * Serves as the plugin's entry point for the cloud terminal: it registers settings, builds the
 * data access layer and tracks a single connection status. Status changes flow through
 * OnConnectionStatusChanged, which stores the new value and raises ConnectionStatusChanged only
 * when it differs. InitAsync opens the connection, GetConnectionStatusAsync and PingService query
 * the terminal through diagnostics, and TerminateAsync closes it. The EFT and printer objects it
 * hands out share its DAL and logger.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.EAM.Printer;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;
using MelveDex.Plugin.AdyenCom.Standard.Cloud.Services;

namespace MelveDex.Plugin.AdyenCom.Standard.Cloud
{   
    public class EAManagement : IEAManagement, IPrinter
    {
        private readonly ISettingsService _settingsService;

        private readonly IPluginLogger _pluginLogger;
        private readonly IDAL _dal;
        private ConnectionStatus _connectionStatus = ConnectionStatus.UnInitialised;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Names the settings service by appending the given id to a fixed prefix, and uses a new
        /// plugin logger.
        /// </summary>
        public EAManagement(string id)
            : this(new SettingsService("MelveDex.Plugin.AdyenCloud-" + id), new PluginLogger())
        { }

        internal EAManagement(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            // CreateSettings returns the instance it was given, so settings and settingsService
            // refer to the same object. The cloud entries are added before the common ones.
            ISettingsService settings = AdyenCom.Cloud.Settings.CreateSettings(settingsService);

            Switch.Settings common = new Switch.Settings(settings);
            common.CreateSettings();

            _settingsService = settings;
            _pluginLogger = pluginLogger;

            ISettingValidationService settingValidationService =
                new SettingValidationService(pluginLogger);
            _dal = new DAL(pluginLogger, settingsService, settingValidationService);
        }

        /// <summary>
        /// Chains to the constructor above, which already builds a DAL, then replaces that DAL with
        /// the one passed in.
        /// </summary>
        internal EAManagement(ISettingsService settingsService, IPluginLogger pluginLogger, IDAL dal)
            : this(settingsService, pluginLogger)
        {
            _dal = dal;
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");

                // PingService turns any failure into an EAException, which is caught below, so
                // this method reports Undefined instead of throwing.
                await PingService();

                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not get connection status: " + e);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }

            return _connectionStatus;
        }

        /// <summary>
        /// Each call creates a new EFT with its own validation service but the shared DAL.
        /// </summary>
        public IEFT GetEFT() => new EFT(this, _dal, _pluginLogger, new SettingValidationService(_pluginLogger));

        public async Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            try
            {
                // The DAL logs and rethrows. Here the error is logged again and turned into an
                // Undefined status, so InitAsync itself does not fail.
                _dal.InitializeConnection();
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to Initialize the connection: " + ex.Message);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");

            OnConnectionStatusChanged(ConnectionStatus.Undefined);

            _dal.CloseConnection();

            return Task.CompletedTask;
        }

        public async Task PingService()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Ping()");

            try
            {
                // The terminal is identified by the TerminalID setting, and a false result sets
                // Undefined rather than throwing.
                var active = await _dal.DiagnosticsAsync(_settingsService.GetValueString(SettingType.TerminalID));

                if (active)
                {
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                }
                else
                {
                    OnConnectionStatusChanged(ConnectionStatus.Undefined);
                }
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal", e);
            }
        }

        private void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Because the field starts as UnInitialised, the first Active or Undefined report
            // always raises the event; repeated reports of the same status do not.
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status.ToString());
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        public IPrinterService GetPrinterService() => new PrinterService(_dal, GetSettingsService(), _pluginLogger);

        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return _settingsService;
		}

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.SetLogService(logService);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }
    }
}
