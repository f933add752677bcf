/*
 * Wraps a Worldpay payment-terminal plugin: each instance gets its own settings store keyed by the
 * id and a DAL that talks to the device. Connection-status reports from the DAL and from this
 * class's own updates both pass through OnConnectionStatusChanged, which caches the value and
 * raises ConnectionStatusChanged only when it differs. GetConnectionStatusAsync probes the device
 * by opening a connection, sending a ping request and closing again. It then returns whatever
 * status the cache holds. GetEFT hands out EFT objects bound to this instance.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Worldpay.Standard.WorldpayRequest;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Worldpay.Standard
{
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Created from a name of "MelveDex.Plugin.Worldpay-" plus the constructor id, so plugins
        /// with different ids keep separate settings.
        /// </summary>
        private readonly ISettingsService settingsService;
        internal DAL dal;
        private PluginLogger _pluginLogger;
        /// <summary>
        /// Created on first access, so SetLogService always has a logger to attach the log service
        /// to.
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
        public event ConnectionStatusChanged ConnectionStatusChanged;
        /// <summary>
        /// Last known status, starting as Inactive; it changes only through
        /// OnConnectionStatusChanged, so the event and this field stay in step.
        /// </summary>
        internal ConnectionStatus connectionStatus = ConnectionStatus.Inactive;

        public EAManagement(String id)
        {
            settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Worldpay-" + id));
            dal = new DAL(settingsService, this);
            // Routes DAL status reports through the same change check as local updates, so
            // subscribers are not notified twice for one status.
            dal.ConnectionStatusChanged += new ConnectionStatusChanged(OnConnectionStatusChanged);
        }

        /// <summary>
        /// Required by all plugins!
        /// </summary>
        public IEFT GetEFT()
        {
            return new EFT(this);
        }

        public async Task InitAsync()
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
                _pluginLogger.Log(LoggingLevel.DEBUG, "Plugin: Worldpay");
                // Awaiting an empty task keeps the method asynchronous; no device setup happens
                // here.
                await Task.Run(() => { });
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Failed to initialize plugin: " + e);
            }
        }

        public async Task TerminateAsync()
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
                // Subscribers see UnInitialised before the connection is closed.
                UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.UnInitialised);
                // CloseConnection returns a task, and Task.Run unwraps it, so the await lasts
                // until the close finishes.
                await Task.Run(() => { return dal.CloseConnection(); });
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Failed to terminate plugin: " + e);
            }
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// Required by all plugins!
        /// </summary>
        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return settingsService;
        }

        /// <summary>
        /// Interface methods
        /// </summary>
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");

            /// Get interface types of this plugin, e.g. what is supported
            List<InterfaceTypes> types = await InterfaceService.GetTypesAsync(this);
            return types;
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");

            try
            {
                // On success this method never sets the status itself; the value returned below is
                // whatever the DAL reported through its event while the ping ran.
                await dal.OpenConnection(this);

                WorldpayPingDeviceRequest pingDevice = new WorldpayPingDeviceRequest
                {
                    TransactionType = "24"
                };

                // The ping is sent with no second argument and sendOnMessagePort set to false.
                await dal.HandleMessageAsync(pingDevice.ToString(), null, sendOnMessagePort: false);
                await dal.CloseConnection();

                _pluginLogger.Log(LoggingLevel.INFO, "Connection status: " + connectionStatus.ToString());
                return connectionStatus;
            }
            catch (EngineException ex)
            {
                // Engine exceptions mark the connection Inactive and are rethrown unchanged.
                UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);
                _pluginLogger.Log(LoggingLevel.ERROR, "Exception in GetConnectionStatusAsync (" + ex.Message + ")");
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure also marks it Inactive, but is wrapped in an EFTException with
                // the HostConnection code.
                UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);
                _pluginLogger.Log(LoggingLevel.ERROR, "Exception in GetConnectionStatusAsync (" + ex.Message + ")");
                throw new EFTException(EFTException.EFTErrorCode.HostConnection, "Could not get connection status", ex);
            }
        }

        private void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // A repeated status, such as Inactive reported while already Inactive, is dropped
            // without logging or raising the event.
            if (!connectionStatus.Equals(status))
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Connection status updated to: " + status.ToString());
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        private void UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus status)
        {
            if (connectionStatus != status)
            {
                OnConnectionStatusChanged(status);
            }
        }
    }
}
