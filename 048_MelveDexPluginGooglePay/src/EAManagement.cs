/*
 * Acts as the plugin entry point that a host drives through IEAManagement: the constructor builds
 * the settings store, InitAsync marks the connection Active, TerminateAsync marks it
 * UnInitialised, and the other methods return the settings, a new EFT feature-flag object, the
 * feature list and the current status. Every status change goes through OnConnectionStatusChanged,
 * which stores the value in _connectionStatus and raises ConnectionStatusChanged only when it
 * differs from the stored one. Logging goes through one PluginLogger created on first use, and
 * SetLogService passes the host's log service to it.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.GooglePay
{
    /// <summary>
    /// The plugin
    /// </summary>
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Status of the Connection
        /// </summary>
        private ConnectionStatus _connectionStatus;

        /// <summary>
        /// Settingsservice
        /// </summary>
        private ISettingsService _settingsService;

        /// <summary>
        /// The logger
        /// </summary>
        private PluginLogger _pluginLogger;

        /// <inheritdoc cref="IEAManagement.ConnectionStatusChanged"/>
        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Every method logs through this property, so the logger is created on the first access
        /// and that same instance is reused afterwards.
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

        /// <summary>
        /// The only constructor for the class containing the plugin information that is specific
        /// </summary>
        /// <param name="id">The plugin id</param>
        public EAManagement(string id)
        {
            // The settings name includes the id, so instances built with different ids get
            // different names. CreateSettings adds its settings to the new service and returns
            // that same service, which is kept for GetSettingsService.
            _settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.GooglePay-{id}"));
        }

        /// <inheritdoc cref="IEAManagement.InitAsync"/>
        public Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            PluginLogger.Log(LoggingLevel.DEBUG, $"Plugin: MelveDex.Plugin.GooglePay");

            try
            {
                //Say the connection is immediately fine, update the status accordingly
                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                // Exceptions, including any thrown by a ConnectionStatusChanged handler, are only
                // logged, so the returned task always completes successfully.
                PluginLogger.Log(LoggingLevel.ERROR, $"Something failed in Init: {e.ToString()}");
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IEAManagement.TerminateAsync"/>
        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
            try
            {
                // A second TerminateAsync call finds the status already UnInitialised and raises
                // no event.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                // OnConnectionStatusChanged stores the status before raising the event, so if a
                // handler threw on the first attempt, the status is already UnInitialised and this
                // call neither logs nor raises the event again.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                PluginLogger.Log(LoggingLevel.ERROR, $"Something failed in Terminate: {e.ToString()}");
                return Task.CompletedTask;
            }
        }

        /// <inheritdoc cref="IEAManagement.GetEFT"/>
        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, $"GetEFT()");
            // A new EFT object is returned on each call; all of its feature flags are false.
            return new MelveDex.Plugin.GooglePay.EFT(this);
        }

        /// <inheritdoc cref="IEAManagement.GetConnectionStatusAsync"/>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, $"GetConnectionStatusAsync()");
            try
            {
                // The task reads _connectionStatus when it runs, so it returns the value held at
                // that moment, not necessarily the one at the time of the call.
                return Task.Run(() => _connectionStatus);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, $"GetConnectionStatusAsync() failed: {e.ToString()}");
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => _connectionStatus);
            }
        }

        /// <inheritdoc cref="IEAManagement.GetPluginFeaturesAsync"/>
        async public Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        /// <inheritdoc cref="IEAManagement.GetSettingsService"/>
        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            // Returns the service built in the constructor, so every caller shares one settings
            // object.
            return _settingsService;
        }

        /// <inheritdoc cref="IEAManagement.SetLogService"/>
        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        /// <summary>
        ///EAManagement sets the ConnectionStatus as it is the only class permitted to change it
        /// </summary>
        /// <param name="status">The new status</param>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // A repeated status is ignored with no log line and no event. For example, after
            // InitAsync has set Active, a second InitAsync call changes nothing.
            if (status != _connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.INFO, $"Connection status changed to: {status.ToString()}");
                _connectionStatus = status;
                // The null-conditional call makes this a no-op when nothing is subscribed.
                // Handlers run synchronously on the caller's thread after the field is updated.
                ConnectionStatusChanged?.Invoke(status);
            }
        }

    }


}
