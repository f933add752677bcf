/*
 * Acts as the plugin's entry point for a BAXI terminal. The constructor builds the settings, event
 * handler and data-access objects once, and the data-access object then loads and unloads the
 * terminal. One connectionStatus field is shared by the init and terminate paths and by status
 * reports from the event handler. Every change goes through OnConnectionStatusChanged, so
 * subscribers hear only real changes.
 */
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System.Collections.Generic;
using MelveDex.Core;
using System;

namespace MelveDex.Plugin.Nets.Baxi
{
    public class EAManagement : IEAManagement, IProperties
    {
        internal EventHandler eventHandler;
        internal DAL dal;
        private PluginLogger _pluginLogger;
        /// <summary>
        /// Created on first access, so the constructor's uses of this property and any later
        /// SetLogService call all act on the same logger instance.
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

        private string _pluginId;

        private readonly ISettingsService settingsService;
        private ConnectionStatus connectionStatus;

        public event ConnectionStatusChanged ConnectionStatusChanged;


        public EAManagement(string id)
        {
            // For id "2" this yields "MelveDex.Plugin.Nets.Baxi-2", which is passed to the
            // settings service here and to each EFT object from GetEFT.
            _pluginId = "MelveDex.Plugin.Nets.Baxi-" + id;
            settingsService = new SettingsService(_pluginId);
            // The service returned by Settings.CreateSettings replaces the one just built, and
            // everything below receives the returned instance.
            settingsService = Settings.CreateSettings(settingsService);
            connectionStatus = ConnectionStatus.UnInitialised;
            eventHandler = new EventHandler(settingsService, PluginLogger);
            eventHandler.ConnectionStatusChanged += OnConnectionStatusChanged;
            eventHandler.taskHandler = new TaskHandler();
            dal = new DAL(settingsService, eventHandler, PluginLogger);
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            try
            {
                await Task.Run(() =>
                {
                    // Reset without raising the event, so the status returned by LoadBaxi triggers
                    // a notification unless it is also UnInitialised.
                    connectionStatus = ConnectionStatus.UnInitialised;
                    ConnectionStatus status = dal.LoadBaxi();
                    OnConnectionStatusChanged(status);
                });
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.TRACE, e.Message);
                // Any failure inside the task, including one thrown by a status subscriber,
                // surfaces as FailedToConnect; the original message is kept only in the TRACE log.
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");
            return Task.Run(() =>
            {
                return connectionStatus;
            });
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            return new EFT(this, _pluginId);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.SetLogService(logService);
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
            return Task.Run(() =>
            {
                // The terminal is unloaded before Inactive is reported, so subscribers see
                // Inactive only after UnloadBaxi has returned.
                dal.UnloadBaxi();
                OnConnectionStatusChanged(ConnectionStatus.Inactive);
            });
        }

        public Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    return dal.GetProperties();
                }
                catch (Exception e)
                {
                    PluginLogger.Log(LoggingLevel.TRACE, e.Message);
                    throw new EAException(e.Message);
                }
            });
        }

        public Task SetPropertyAsync(EAMProperties property, string value)
        {
            // Throws as soon as it is called instead of returning a faulted task, so callers see
            // it at the call rather than when awaiting.
            throw new EAException(EAException.EAErrorCode.NotSupported, "SetProperyAsync is not supported in Nets.Baxi");
        }

        private void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Equal statuses are dropped, e.g. two Inactive reports in a row raise
            // ConnectionStatusChanged once; the field is updated before the event fires, so
            // handlers reading the status see the new value.
            if (!connectionStatus.Equals(status))
            {
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
                PluginLogger.Log(LoggingLevel.TRACE, "OnConnectionStatusChanged() Connection status updated to: " + status.ToString());
            }
        }
    }
}
