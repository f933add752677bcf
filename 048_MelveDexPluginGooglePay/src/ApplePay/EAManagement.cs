// The ApplePay plugin that PluginFactory (023) names for ApplePay: like its GooglePay sibling, it
// only holds the Apple Pay wallet settings; the token itself is paid through a gateway plugin.
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.ApplePay
{
    /// <summary>
    /// The plugin
    /// </summary>
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Holds the enum's default until InitAsync or TerminateAsync moves it;
        /// OnConnectionStatusChanged is the only code here that writes it.
        /// </summary>
        private ConnectionStatus _connectionStatus;

        private ISettingsService _settingsService;

        private PluginLogger _pluginLogger;

        /// <inheritdoc cref="IEAManagement.ConnectionStatusChanged"/>
        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Created on first use, so logging calls made before SetLogService still have a logger to
        /// go to.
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

        /// <param name="id">The plugin id</param>
        public EAManagement(string id)
        {
            // The settings name joins the plugin name and the id, e.g. id "2" gives
            // MelveDex.Plugin.ApplePay-2.
            _settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.ApplePay-{id}"));
        }

        /// <inheritdoc cref="IEAManagement.InitAsync"/>
        public Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            try
            {
                // With no device to reach, init only reports Active; the catch logs an exception
                // thrown by a ConnectionStatusChanged subscriber, and the task still completes.
                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.ERROR, $"Something failed in Init: {e.ToString()}");
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IEAManagement.TerminateAsync"/>
        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
            // The event fires only if the status was not already UnInitialised.
            OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IEAManagement.GetEFT"/>
        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, $"GetEFT()");
            // A new EFT is returned on every call; it carries only constant feature flags.
            return new EFT(this);
        }

        /// <inheritdoc cref="IEAManagement.GetConnectionStatusAsync"/>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, $"GetConnectionStatusAsync()");
            // Returns the last status set here, without checking anything.
            return Task.FromResult(_connectionStatus);
        }

        /// <inheritdoc cref="IEAManagement.GetPluginFeaturesAsync"/>
        async public Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            // The feature list comes from InterfaceService, given this instance.
            return await InterfaceService.GetTypesAsync(this);
        }

        /// <inheritdoc cref="IEAManagement.GetSettingsService"/>
        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return _settingsService;
        }

        /// <inheritdoc cref="IEAManagement.SetLogService"/>
        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "SetLogService()");
            // Goes through the property, so the logger is created first if nothing has logged yet.
            PluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// EAManagement sets the ConnectionStatus as it is the only class permitted to change it
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Repeated statuses are dropped, so subscribers see only transitions; calling
            // InitAsync twice raises Active once.
            if (status != _connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.INFO, $"Connection status changed to: {status.ToString()}");
                _connectionStatus = status;
                // Raised synchronously after the field is updated, so a handler that calls
                // GetConnectionStatusAsync already sees the new status.
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
