/*
 * Sets up the LorneDex plugin and manages its lifetime. The constructor registers default
 * settings, builds the DAL and creates one shared PluginLogger. The EFT objects returned by GetEFT
 * reach the terminal through that DAL and log through that logger. Init, terminate and status
 * queries only move a stored ConnectionStatus, and OnConnectionStatusChanged raises the event only
 * when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.LorneDex
{
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Single data-access object per EAManagement; every EFT created by GetEFT uses this same
        /// instance for connect, send, receive and close.
        /// </summary>
        internal DAL DAL;

        private ConnectionStatus _connectionStatus;
        private ISettingsService _settingsService;
        private PluginLogger _pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Created on first access and then reused, so the DAL, every EFT and SetLogService all
        /// work with the same PluginLogger object.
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
            // The id is built into the settings name, so instances made with different ids get
            // differently named settings services; CreateSettings returns the same service it was
            // given after adding the defaults.
            _settingsService = Settings.CreateSettings(new SettingsService($" MelveDex.Plugin.LorneDex-{id}"));
            // Reading PluginLogger here creates the logger if it does not exist yet, so the DAL
            // and later EFT objects share it.
            DAL = new DAL(_settingsService, PluginLogger);
        }

        public Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            PluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.LorneDex");

            try
            {
                // No terminal is contacted here; Init only marks the plugin Active. If an event
                // handler throws, the error is logged and the task still completes normally.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Something failed in Init: " + e);
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");
            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                // The status is stored before the event is raised, so if a handler threw on the
                // first call this repeat call finds UnInitialised already set and raises nothing.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                PluginLogger.Log(LoggingLevel.ERROR, "Something failed in Terminate: " + e);
                return Task.CompletedTask; 
            }
        }

        public IEFT GetEFT() 
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            // A new EFT is returned on each call, but it holds this instance, so it shares the DAL
            // and logger.
            return new EFT(this);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
            try
            {
                // Reports Active without checking the terminal. Because duplicates are filtered,
                // only the first call after a different status raises the event.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "GetConnectionStatusAsync() failed: " + e);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }
        
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");
            // The feature list is delegated to InterfaceService, which is given this instance.
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService() 
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetSettings()");
            return _settingsService; 
        }
        
        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.INFO, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }
        
        /// <summary>
        /// Compares with the last stored status, so repeated identical statuses are ignored.
        /// Handlers run synchronously on the caller's thread.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != _connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.DEBUG, "Connection status changed to: " + status.ToString());
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
