/*
 * The plugin entry point owns one settings store, one logger and one data-access object, and hands
 * them to a fresh request builder each time it checks the service. Initialisation and status
 * checks both send the same country-list GET. An OK reply maps to Active and anything else to
 * UnInitialised, while termination sets UnInitialised. Every status change goes through one
 * method, which stores the value and raises the change event only when it differs, so repeated
 * checks with the same result stay silent.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using RestSharp;
using System.Threading.Tasks;
using System.Collections.Generic;
using MelveDex.Core;
using System.Net;
using System;

namespace MelveDex.Plugin.Rapyd
{
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Holds the last status set through OnConnectionStatusChanged, and is what
        /// GetConnectionStatusAsync hands back.
        /// </summary>
        private ConnectionStatus connectionStatus;
        private ISettingsService settingsService;
        internal DAL DAL;
        private PluginLogger _pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Created on first use so the constructor can pass it to the data-access object. A log
        /// service set later through SetLogService reaches this same instance.
        /// </summary>
        internal PluginLogger PluginLogger
        {
            get {
                if(_pluginLogger == null)
                {
                    _pluginLogger = new PluginLogger();
                }

                return _pluginLogger;
            }
        }

        public EAManagement(string id)
        {
            // Settings are stored under a name built from the id, so each plugin instance reads
            // its own endpoint, credentials and timeout.
            settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Rapyd-" + id));
            DAL = new DAL(settingsService, PluginLogger);
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            PluginLogger.Log(LoggingLevel.DEBUG, "Plugin: " + GetType().Namespace);
            try {
                var requestHandler = new RequestHandler(settingsService, PluginLogger);
                var request = requestHandler.GetCountries(); 
                var result = await DAL.ExecuteAsync(request);

                if(result.StatusCode == HttpStatusCode.OK) {
                    PluginLogger.Log(LoggingLevel.INFO, "Successfully pinged the Rapyd service");
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                } else {
                    PluginLogger.Log(LoggingLevel.ERROR, "Unable to ping the Rapyd service");
                    OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                }
            }
            catch(Exception ex)
            {
                // Failures here, including a timeout from the data-access object, are only logged,
                // so the status keeps its previous value.
                PluginLogger.Log(LoggingLevel.FATAL, "Something failed in Init: " + ex.ToString());
            }
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
            try {
                // Event handlers run synchronously inside this call, before the completed task is
                // returned.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception ex) {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                PluginLogger.Log(LoggingLevel.FATAL, "Something failed in Terminate: " + ex.ToString());
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            return new EFT(this);
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");
            try {
                var requestHandler = new RequestHandler(settingsService, PluginLogger);
                var request = requestHandler.GetCountries();
                var result = await DAL.ExecuteAsync(request);

                if(result.StatusCode == HttpStatusCode.OK) {
                    PluginLogger.Log(LoggingLevel.INFO, "Successfully pinged the Rapyd service");
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                } else {
                    PluginLogger.Log(LoggingLevel.ERROR, "Unable to ping the Rapyd service");
                    OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                }

                // Returns the value just stored by the call above, not the raw HTTP result.
                return connectionStatus;
            }
            catch (Exception ex) {
                // Unlike InitAsync, a failure here sets Undefined before returning, so callers see
                // it in the result.
                PluginLogger.Log(LoggingLevel.FATAL, "GetConnectionStatusAsync() failed: " + ex.ToString());
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return connectionStatus;
            }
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

        public void SetLogService(Domain.ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.WARNING, "Connection status changed to: " + status.ToString());
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
