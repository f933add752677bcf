// EAManagement of the Ixdara Point plugin, which the folder lacks and PluginFactory creates: written
// after the siblings' pattern (034), holding the settings, the DAL and the connection status.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    /// <summary>
    /// The id names both the settings and the key-value store. Instances with different ids
    /// therefore keep separate configuration and stored data.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        internal readonly ISettingsService settingsService;
        internal readonly KeyValueStoreService keyValueStoreService;
        /// <summary>
        /// Built once in the constructor and used by every SendAsync.
        /// </summary>
        internal readonly IDal dal;
        /// <summary>
        /// Starts as UnInitialised and is changed only through
        /// UpdateConnectionStatusAndNotifyIfChanged.
        /// </summary>
        protected ConnectionStatus connectionStatus;
        private readonly PluginLogger _pluginLogger = new PluginLogger();

        internal PluginLogger PluginLogger => _pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // For example, id "1" gives the store name "MelveDex.Plugin.Ixdara.Point-1", used for
            // both settings and key-value data.
            settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Ixdara.Point-" + id));
            keyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.Ixdara.Point-" + id);
            // The field initializer for _pluginLogger runs before this body, so the DAL receives
            // an existing logger.
            dal = new IxdaraPointDAL(settingsService, PluginLogger);
            connectionStatus = ConnectionStatus.UnInitialised;
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            PluginLogger.Log(LoggingLevel.INFO, "Plugin: Ixdara Point");
            await Task.CompletedTask;
            // Init does not connect. It only moves the status to Inactive, which raises the event
            // the first time, coming from UnInitialised. Only a successful SendAsync makes the
            // status Active.
            UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);
        }

        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");
            await Task.CompletedTask;
            // Terminate also just sets Inactive. Nothing is raised if the status already was
            // Inactive.
            UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
            return await Task.FromResult(connectionStatus);
        }

        /// <summary>
        /// Sends the request on the main or secondary port, encrypted when the settings ask for it,
        /// and keeps the connection status in step with the outcome.
        /// </summary>
        internal async Task<System.Xml.Linq.XDocument> SendAsync(System.Xml.Linq.XDocument request, bool useSecondaryPort = false)
        {
            try
            {
                System.Xml.Linq.XDocument response;
                // The encryption setting is read on every call, so a change applies to the next
                // request. The encrypted path creates a new CryptoService each time and passes the
                // KeyIdentifier and Secret settings.
                if (settingsService.GetValueBool(SettingType.UseEncryption))
                    response = await dal.ProcessRequestEncryptedAsync(request, useSecondaryPort, new CryptoService(),
                        settingsService.GetValueString(SettingType.KeyIdentifier), settingsService.GetValueString(SettingType.Secret));
                else
                    response = await dal.ProcessRequestAsync(request, useSecondaryPort);
                // Any reply that arrives without an exception marks the link Active.
                UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Active);
                return response;
            }
            catch (EAException ex) when (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect || ex.ErrorCode == EAException.EAErrorCode.ConnectionTimeout)
            {
                UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);
                throw;
            }
        }

        public void UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus status)
        {
            // Comparing first means the event and the trace line fire only on a real change. For
            // example, a run of successful requests raises Active once.
            if (connectionStatus != status)
            {
                connectionStatus = status;
                // Subscribers are notified before the trace line is logged. If there are none, the
                // null-conditional skips the call.
                ConnectionStatusChanged?.Invoke(status);
                PluginLogger.Log(LoggingLevel.TRACE, "Connection status updated to:" + status.ToString());
            }
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetSettings()");
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.SetLogService(logService);
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            // A new EFT is created on each call, and all of them share this instance's logger,
            // settings and key-value store.
            return new EFT(this, PluginLogger);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }
    }
}
