/*
 * Acts as the plugin's entry object. The constructor builds a settings service keyed by the
 * instance id and a DAL that shares the lazily created logger. After that, the host's lifecycle
 * calls only log and push connection states through OnConnectionStatusChanged. That method is the
 * one place the stored status changes, and it raises ConnectionStatusChanged only when the value
 * differs, so repeated Init or status queries notify subscribers once. GetEFT and
 * GetLineItemsService hand out new service objects on each call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.FreedomPay.COM;

namespace MelveDex.Plugin.FreedomPay
{
    public class EAManagement : IEAManagement, ILineItems
    {
        private ConnectionStatus _connectionStatus;
        internal ISettingsService SettingsService;
        internal DAL DAL;
        internal LineItemService LineItemService;
        private PluginLogger _pluginLogger;

        /// <summary>
        /// Created on first use, so the DAL built in the constructor and every later caller share
        /// one logger; SetLogService configures this instance rather than replacing it.
        /// </summary>
        internal PluginLogger PluginLogger => _pluginLogger ?? (_pluginLogger = new PluginLogger());

        public event ConnectionStatusChanged ConnectionStatusChanged;

        private readonly string _id;

        /// <summary>
        /// The settings name is a fixed prefix plus the id, so instances with different ids keep
        /// separate settings; _id is also passed to each EFT object that GetEFT creates.
        /// </summary>
        public EAManagement(string id)
        {
            SettingsService = Settings.CreateSettings(new SettingsService(" MelveDex.Plugin.FreedomPay-" + id));
            DAL = new DAL(SettingsService, PluginLogger);
            _id = id;
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(InitAsync) + "()");

            PluginLogger.Log(LoggingLevel.TRACE, "Plugin: MelveDex.Plugin.FreedomPay");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Something failed in Init: " + e);
            }
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(TerminateAsync) + "()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                // If a subscriber threw, the status was already stored before the event fired, so
                // this repeat call is stopped by the equality check and only the error is logged.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                PluginLogger.Log(LoggingLevel.ERROR, "Something failed in Terminate: " + e);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(GetEFT) + "()");
            return new EFT(this, _id);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(GetConnectionStatusAsync) + "()");
            try
            {
                // Always reports Active; the event fires only on the first call after a different
                // status was stored.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, $"{nameof(GetConnectionStatusAsync)}() failed: {e}");
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(GetPluginFeaturesAsync) + "()");
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
            return SettingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.TRACE, nameof(SetLogService) + "()");
            PluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// Assigns before invoking, so a throwing subscriber still leaves the new status stored;
        /// passing the status already held raises nothing.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status == _connectionStatus) return;
            PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status);
            _connectionStatus = status;
            ConnectionStatusChanged?.Invoke(status);
        }
        public ILineItemsService GetLineItemsService()
        {
            // Each call builds a new LineItemService and overwrites the field, so only the most
            // recently returned instance is the one the field references.
            LineItemService = new LineItemService(PluginLogger);

            return LineItemService;
        }
    }
}
