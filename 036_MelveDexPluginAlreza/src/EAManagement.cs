using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Alreza.Sdk;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Alreza
{
    /// <summary>
    /// This class manages the connection and communication with the external accessory.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;
        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;
        private readonly string _id;


        /// <summary>
        /// This function is called whenever the connection status has changed which also covers the first Android init phase. Feel free to use this or ignore it.
        /// </summary>
        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// This constructor is called once <b>per device</b> by the Android system. The system also looks for the PluginInformation.xml in the 
        /// Android.Assets directory. Therefore, don't put any prerequisites into the constructor because any error will cause the plugin 
        /// not to be listed by the Android system but there is no GUI output for any console logs or exceptions besides the UI plugin list.
        /// </summary>
        public EAManagement(string id)
        {
            // Settings are keyed by the device id, so each connected terminal keeps its own
            // settings collection.
            _settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.Alreza-{id}"));
            _pluginLogger = new PluginLogger();
            _dal = new Dal(_settingsService, _pluginLogger);
            // The constructor only wires objects together and touches no hardware, so it cannot
            // fail on a missing terminal.
            _eamService = new EAMService(_dal);
            _id = id;
        }

        /// <summary>
        /// This function is called once when a new connection between the accessory and the Android device established.
        /// It should trigger the authentication flow if needed, and update the connection status.
        /// </summary>
        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "Plugin: MelveDex.Plugin.Alreza");

            try
            {
                // Status comes from the SDK setup check. Exceptions are logged and swallowed, so
                // init never fails toward the host app, and the status is then left unchanged.
                OnConnectionStatusChanged(!MadaSdkWrapper.CheckSetup(_pluginLogger)
                    ? ConnectionStatus.Undefined
                    : ConnectionStatus.Active);                

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in init: " + ex);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// This function is called when the user disconnects the accessory or when the connection is lost.
        /// </summary>
        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // DISCONNECTED is raised again on failure so listeners are told even if the first
                // attempt threw.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in terminate: " + ex);
                return Task.CompletedTask;
            }
        }


        /// <summary>
        /// Getter for the EFT interface
        /// </summary>
        /// <returns>IEFT Implementation</returns>
        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
            return new EFT(_dal, _settingsService, _pluginLogger, _id);
        }

        /// <summary>
        /// Reports the current connection status of the accessory.
        /// </summary>
        /// <returns>The connection status</returns>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");

            try
            {
                // Always reports CONNECTED without probing the terminal. The catch branch is
                // reached only if a status-changed handler throws.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "GetConnectionStatusAsync() failed: " + ex);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        /// <summary>
        /// This function gets called when the Android system requires access to the settings collection. Do not create a new settings collection.
        /// Only expose your existing collection.
        /// </summary>
        /// <returns>Collection of settings</returns>
        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
            return _settingsService;
        }

        /// <summary>
        /// This function sets the log service that will be used to log messages from the plugin.
        /// </summary>
        /// <param name="logService"></param>
        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "SetLogService()");
            _pluginLogger.SetLogService(logService);
        }


        /// <summary>
        /// Raises the event only on an actual change, so repeated calls with the same status are
        /// silent. The field starts at the enum default until the first change.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status == _connectionStatus) return;

            _pluginLogger.Log(LoggingLevel.INFO, $"Connection status changed to: {status}");
            _connectionStatus = status;
            ConnectionStatusChanged?.Invoke(status);
        }
    }
}
