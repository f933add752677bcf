/*
 * Exposes a device plugin whose work goes through a DAL built for one id with its own settings
 * store. InitAsync runs a state check, then initialize, then login, and TerminateAsync shuts the
 * session down. Both report results only through OnConnectionStatusChanged, which keeps the one
 * cached status field and raises the event. EFT, printer and on-screen display features are handed
 * out from here, and the printer service and EFT object receive this instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT;
using System.Runtime.InteropServices.ComTypes;
using MelveDex.Plugin.Ixdara.Global.Standard.COM;
using MelveDex.Domain.EAM;

namespace MelveDex.Plugin.Ixdara.Global.Standard {
    public class EAManagement : IEAManagement, IPrinter, IDisplayOnTerminalScreen {

        private ISettingsService _settingsService;
        internal DAL DAL;
        /// <summary>
        /// Holds the enum default until OnConnectionStatusChanged writes it; that method is its
        /// only writer.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private PrinterService _printerService;
        private PluginLogger _pluginLogger;
        /// <summary>
        /// Created on first access, which happens in the constructor when the logger is passed to
        /// the DAL.
        /// </summary>
        internal PluginLogger PluginLogger {
            get {
                if(_pluginLogger == null) {
                    _pluginLogger = new PluginLogger();
                }

                return _pluginLogger;
            }
        }

        public event ConnectionStatusChanged ConnectionStatusChanged;
        public event PrintingStatus PrintingEvent;

        public EAManagement(string id) {
            // Settings service.
            _settingsService = Settings.CreateSettings(new SettingsService(" MelveDex.Plugin.Ixdara.Global" + "-" + id));

            DAL = new DAL(_settingsService, id, PluginLogger);
            _printerService = new PrinterService(this);
        }

        public async Task InitAsync() {
            PluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            PluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.Ixdara.Global");

            try {
                var state = await DAL.GetStateAsync();
                // Any other state skips the whole sequence, and the status stays unchanged.
                if(state == FenleZo.TransactionManagerState.NotInitialized) {
                    var initResult = await DAL.InitializeAsync();
                    // Zero counts as success. Any other result terminates the session and reports
                    // UnInitialised.
                    if(initResult == 0) {
                        var loginResult = await DAL.LoginAsync();
                        if(loginResult == 0) {
                            // Device information is logged only after both initialize and login
                            // return zero.
                            DAL.LogDeviceInformation();
                            OnConnectionStatusChanged(ConnectionStatus.Active);
                        }
                        else {
                            await DAL.TerminateAsync();
                            OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                        }
                    }
                    else {
                        await DAL.TerminateAsync();
                        OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                    }
                }
            }
            catch(Exception e) {
                // The exception is logged and swallowed, so the status keeps its last value and
                // the caller sees no error.
                PluginLogger.Log(LoggingLevel.ERROR, "Something failed in Init: " + e.ToString());
            }
        }

        public async Task TerminateAsync() {
            PluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");

            try {
                // Only a session that has left NotInitialized is shut down; the status is reported
                // as UnInitialised either way, and Undefined only when the check or the shutdown
                // throws.
                if(await DAL.GetStateAsync() != FenleZo.TransactionManagerState.NotInitialized) {
                    await DAL.TerminateAsync();
                }

                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
            }
            catch(Exception e) {
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                PluginLogger.Log(LoggingLevel.ERROR, "Something failed in Terminate: " + e.ToString());
            }
        }

        public IEFT GetEFT() {
            PluginLogger.Log(LoggingLevel.INFO, "GetEFT()");

            // A new EFT object is built on every call.
            return new EFT(this);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync() {
            PluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");

            // Returns the cached field without querying the DAL.
            return Task.Run(() => {
                return _connectionStatus;
            });
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync() {
            PluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");

            return (await InterfaceService.GetTypesAsync(this));
        }

        public ISettingsService GetSettingsService() {
            PluginLogger.Log(LoggingLevel.INFO, "GetSettings()");

            return _settingsService;
        }

        public void SetLogService(ILogService logService) {
            PluginLogger.Log(LoggingLevel.INFO, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status) {
            // Repeated statuses are ignored, so two failed InitAsync calls raise UnInitialised
            // only once.
            if(status != _connectionStatus) {
                PluginLogger.Log(LoggingLevel.WARNING, "Connection status changed to: " + status.ToString());

                _connectionStatus = status;
                // The event is raised after the field is updated, so handlers reading the status
                // see the new value.
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        public IPrinterService GetPrinterService() {
            return _printerService;
        }

        public async Task DisplayOnTerminalScreen(string text, int displayTime) {
            // Text and display time are passed to the DAL unchanged.
            await DAL.StartPresentCustomerContent(text, displayTime);
        }
    }
}
