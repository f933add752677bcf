/*
 * Hosts the plugin for one configured terminal. The constructor builds a settings service and a
 * key-value LocalStore, both keyed by a plugin name that ends with the id. InitAsync then creates
 * the DAL that EFT objects use for every terminal call, so it must run before any EFT operation
 * reaches the terminal. Connection status lives in one field and changes only through
 * OnConnectionStatusChanged, which raises ConnectionStatusChanged when the value actually differs.
 * Logging goes through a lazily created PluginLogger that is shared with every EFT handed out by
 * GetEFT.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.IDP
{
    using MelveDex.Core;
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Domain.ExternalAccessoryManagement;
    using MelveDex.Plugin.Sybeno.Turkey.IDP.COM;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Holds the enum's default value until OnConnectionStatusChanged first sets it, and
        /// GetConnectionStatusAsync reports it as is.
        /// </summary>
        private ConnectionStatus connectionStatus;
        private readonly ISettingsService settingsService;
        private readonly string id;

        /// <summary>
        /// Stays null until InitAsync constructs it. EFT reads it on each terminal call, bank list
        /// lookup and TUID generation.
        /// </summary>
        internal MelveDex.Plugin.Sybeno.Turkey.IDP.COM.DAL DAL;
        public LocalStore LocalStore;
        private PluginLogger _pluginLogger;
        /// <summary>
        /// Created on first use, so logging works even before SetLogService is called. EFT
        /// instances take this same object, so a log service set later reaches them too.
        /// </summary>
        internal PluginLogger PluginLogger => _pluginLogger ?? (_pluginLogger = new PluginLogger());

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The id is appended with no separator, so id "2" gives
            // "MelveDex.Plugin.Sybeno.Turkey.IDP2". The same name keys both the settings service
            // and the local store.
            var pluginName = $"MelveDex.Plugin.Sybeno.Turkey.IDP{id}";

            // Settings.CreateSettings registers every plugin setting on the new service and
            // returns that same service, which is then kept for the instance's lifetime.
            settingsService = Settings.CreateSettings(new SettingsService(pluginName));
            this.id = id;
            LocalStore = new LocalStore(pluginName);
        }

        public Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, $"InitAsync()");
            PluginLogger.Log(LoggingLevel.INFO, $"Plugin: Sybeno.Turkey.IDP");

            try
            {
                // If DAL construction throws, the catch below sets the status to Undefined. The
                // returned task still completes normally, so callers learn of the failure only
                // through the status or the event.
                DAL = new DAL(settingsService, id, PluginLogger);
                OnConnectionStatusChanged(ConnectionStatus.Active);

                // The task's result of 0 has no meaning. It only gives the interface a task to
                // await.
                return Task.Run(() => 0);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, $"Something failed in Init: {e}");

                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => 0);
            }
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, $"TerminateAsync()");

            try
            {
                // Only the status moves to UnInitialised. DAL and the store are left as they are.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);

                return Task.Run(() => 0);
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                PluginLogger.Log(LoggingLevel.ERROR, $"Something failed in Terminate: {e.Message}");

                return Task.Run(() => 0);
            }
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.INFO, $"GetEFT()");

            // Each call returns a new EFT. All of them share this instance's DAL, LocalStore and
            // logger.
            return new EFT(this);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, $"GetConnectionStatusAsync()");

            try
            {
                // The field is read when the task runs, not when this method is called.
                return Task.Run(() => connectionStatus);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, $"GetConnectionStatusAsync() failed: {e.Message}");
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, $"GetPluginFeaturesAsync()");

            return await Core.InterfaceService.GetTypesAsync(this);
        }

        public async Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, $"GetPropertiesAsync()");

            // No properties are reported, so the result is an empty dictionary.
            return await Task.Run(() => new Dictionary<EAMProperties, string>());
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.INFO, $"GetSettings()");

            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.INFO, $"SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Setting the status it already has neither logs nor raises ConnectionStatusChanged.
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.WARNING, $"Connection status changed to: {status.ToString()}");

                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
