/*
 * Acts as the plugin object the host talks to: it owns the settings, the logger and one DAL, and
 * it tracks a connection status that it reports through the ConnectionStatusChanged event.
 * Connections are short-lived. InitAsync connects once to learn whether the terminal answers and
 * then closes, and PrinterService.PrintAsync opens, uses and closes its own connection through
 * ConnectAsync and CloseConnection. The IP address and main port are read from settings on every
 * connect, so changed settings apply from the next operation on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    /// <summary>
    /// The plugin entry point
    /// </summary>
    public class EAManagement : IEAManagement, IPrinter
    {
        /// <summary>
        /// Starts as UnInitialised and changes only through OnConnectionStatusChanged; closing the
        /// socket does not reset it.
        /// </summary>
        protected ConnectionStatus connectionStatus = ConnectionStatus.UnInitialised;
        private readonly ISettingsService settingsService;

        internal DAL DAL;

        private PluginLogger _pluginLogger;
        
        /// <summary>
        /// Created on first use, so SetLogService attaches its log service to the same logger that
        /// every later call writes to.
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
            // Settings are keyed by the plugin id, so instances with different ids keep separate
            // settings.
            settingsService = Settings.CreateSettings(new SettingsService("globalpayments-" + id));

            this.DAL = new DAL();
        }

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "InitAsync()");

            await ConnectAsync();

            await DAL.CloseAsync();
        }

        internal async Task ConnectAsync()
        {
            // A failed connect does not throw: TcpClient logs the error and returns false, which
            // is reported here as Undefined.
            if(await this.DAL.ConnectAsync(this.settingsService.GetValueString(SettingType.IPAddress), this.settingsService.GetValueInt(SettingType.MainPort), this.PluginLogger))
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            else
            {
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
        }

        internal async Task CloseConnection()
        {
            await DAL.CloseAsync();
        }


        /// <summary>
        /// Returns the status recorded by the last connect attempt, not a live check of the socket.
        /// </summary>
        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");

            return await Task.Run(() =>
            {
                return connectionStatus;
            });
        }

        public IEFT GetEFT()
        {
            return new EFT(this);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");

            return await MelveDex.Core.InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            this.PluginLogger.SetLogService(logService);
        }

        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");

            await this.DAL.CloseAsync();
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Repeated reports of the same status neither log nor raise the event.
            if(status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.DEBUG, "Connection status changed to: " + status.ToString());

                connectionStatus = status;

                ConnectionStatusChanged?.Invoke(status);
            }            
        }

        /// <summary>
        /// Each call returns a new printer service that shares this instance's DAL, so its connect
        /// and close act on the same socket as every other operation.
        /// </summary>
        public IPrinterService GetPrinterService()
        {
            return new PrinterService(this.DAL, this);
        }
        
    }
}
