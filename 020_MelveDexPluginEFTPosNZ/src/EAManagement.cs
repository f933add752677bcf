/*
 * Implements the accessory-management and printer interfaces for one terminal, keyed by an id that
 * names the settings and local-store folder. The constructor builds the settings service, the DAL
 * and the LocalStore, and shares one logger with the DAL. InitAsync checks the terminal with a
 * poll over a short-lived connection and reports the result through OnConnectionStatusChanged.
 * That method raises ConnectionStatusChanged only when the status differs. EFT and printer objects
 * are created anew on each call and receive this instance.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.EFTPosNZ
{
    public class EAManagement : IEAManagement, IPrinter
    {
        public event ConnectionStatusChanged ConnectionStatusChanged;
        public LocalStore LocalStore;
        private ConnectionStatus connectionStatus;
        internal DAL DAL;
        private PluginLogger _pluginLogger;
        private readonly ISettingsService settingsService;

        /// <summary>
        /// Creates the logger on first use. The constructor touches this property when building the
        /// DAL, so _pluginLogger is set before SetLogService reads the field directly.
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
            // Example: id "A" gives the folder "MelveDex.Plugin.EFTPosNZ-A", shared by the
            // settings service and the LocalStore.
            var folder = "MelveDex.Plugin.EFTPosNZ-" + id;
            settingsService = Settings.CreateSettings(new SettingsService(folder));
            DAL = new DAL(settingsService, PluginLogger);
            LocalStore = new LocalStore(folder);
        }

        /// <summary>
        /// Exceptions are logged and mapped to Undefined, not rethrown. The status becomes Active
        /// even when the poll returns false; only a warning is logged. The finally block closes the
        /// connection on both paths, so none stays open after this call.
        /// </summary>
        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(InitAsync) + "()");
            PluginLogger.Log(LoggingLevel.TRACE, "Plugin: MelveDex.Plugin.EFTPosNZ");
            try
            {
                await DAL.ConnectAsync();
                var request = RequestHandler.CreatePingRequest(GetSettingsService());
                await DAL.SendAsync(request);
                if (!await DAL.ReceivePollAsync())
                {
                    PluginLogger.Log(LoggingLevel.WARNING, "Terminal is busy");
                }
                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (Exception ex)
            {
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                PluginLogger.Log(LoggingLevel.ERROR, "Something failed in Init, e:\n" + ex);
            }
            finally
            {
                await DAL.CloseAsync();
            }
        }

        /// <summary>
        /// Only sets UnInitialised and touches no connection. The catch branch also returns a
        /// completed task.
        /// </summary>
        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(TerminateAsync) + "()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                PluginLogger.Log(LoggingLevel.WARNING, "Something failed in Terminate: " + ex.Message);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(GetEFT) + "()");
            return new EFT(this);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(GetConnectionStatusAsync) + "()");
            // Task.Run only wraps the current field, which holds the last status accepted by
            // OnConnectionStatusChanged.
            return Task.Run(() => connectionStatus);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(GetPluginFeaturesAsync) + "()");
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(SetLogService) + "()");
            _pluginLogger.SetLogService(logService);
        }

        public IPrinterService GetPrinterService()
        {
            return new PrinterService(this);
        }
        
        /// <summary>
        /// A repeated report of the same status is dropped: no log line is written and no event is
        /// raised.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != this.connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status);
                this.connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
