/*
 * Owns the plugin's link to the payment terminal and hands out EFT objects that use it. The
 * constructor builds a settings store named after the id, then a logger, then a serial or TCP DAL
 * chosen from those settings, and EFT instances reach that DAL through the internal field.
 * InitAsync connects and TerminateAsync closes, and both report the outcome only through
 * OnConnectionStatusChanged. That method stores the status that GetConnectionStatusAsync later
 * returns and raises the event when the value changes. Errors while connecting or closing are
 * logged and turned into a status, never rethrown.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.NETSingapore
{
    /// <summary>
    /// EAManagement implementation
    /// </summary>
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Starts at the enum's default value. Only OnConnectionStatusChanged writes it, and
        /// GetConnectionStatusAsync reads it.
        /// </summary>
        private ConnectionStatus _connectionStatus;

        private readonly ISettingsService _settingsService;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// The serial or TCP transport, picked once in the constructor. EFT sends every request and
        /// settlement through it with SendAndReceivePollAsync.
        /// </summary>
        internal IDAL DAL;

        /// <summary>
        /// The id the plugin was made with; it names the plugin's own stores.
        /// </summary>
        internal readonly string Id;

        /// <summary>
        /// EAM Constructor
        /// </summary>
        /// <param name="id">The id to add in the KeyValueStore</param>
        public EAManagement(string id)
        {
            Id = id;
            // The store's name embeds the id, so plugin instances with different ids keep separate
            // settings. CreateSettings registers the plugin's fields on the store and returns the
            // same service.
            _settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.NETSingapore-{id}"));
            _pluginLogger = new PluginLogger();
            // Must come last, because GetDAL reads _settingsService and passes _pluginLogger, so
            // both have to be assigned first. GetDAL is only called here, so the connection
            // setting's value at construction decides the transport.
            DAL = GetDAL();
        }

        /// <inheritdoc cref="IEAManagement.InitAsync" />
        public async Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.NETSingapore");
            
            try
            {
                // A failed connect is caught below, so callers of InitAsync see no exception and
                // must check the status or the event instead.
                await DAL.ConnectAsync();
                
                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Something failed in Init: " + e);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
        }

        /// <inheritdoc cref="IEAManagement.TerminateAsync" />
        public async Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");

            try
            {
                // The status changes before CloseAsync, so listeners learn of the termination even
                // if closing throws. The repeat call in the catch then raises nothing, because the
                // status is already UnInitialised.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);

                await DAL.CloseAsync();
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.FATAL, "Something failed in Terminate: " + e);
            }
        }

        /// <inheritdoc cref="IEAManagement.GetEFT" />
        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            
            // Each call makes a new EFT bound to this instance, so all of them share the one DAL,
            // logger and settings service.
            return new NETSingapore.EFT(this, _pluginLogger);
        }

        /// <inheritdoc cref="IEAManagement.GetConnectionStatusAsync" />
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
            
            try
            {
                // Reports the status that Init and Terminate stored, without checking the link.
                return Task.Run(() => _connectionStatus);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "GetConnectionStatusAsync() failed: " + e);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }
        
        /// <inheritdoc cref="IEAManagement.GetPluginFeaturesAsync" />
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");
            
            return await InterfaceService.GetTypesAsync(this);
        }

        /// <inheritdoc cref="IEAManagement.GetSettingsService" />
        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetSettings()");
            
            return _settingsService;
        }

        /// <inheritdoc cref="IEAManagement.SetLogService" />
        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "SetLogService()");
            
            _pluginLogger.SetLogService(logService);
        }

        /// <inheritdoc cref="IEAManagement.ConnectionStatusChanged" />
        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Called when the connection status changed; raises ConnectionStatusChanged if the status differs from the current one
        /// </summary>
        /// <param name="status">The new connection status</param>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Repeating the current status does nothing: no log line and no event. For example,
            // two successful InitAsync calls raise Active only once.
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Connection status changed to: " + status);
                
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        private IDAL GetDAL()
        {
            if (SettingsHelper.IsSerialCommunication(_settingsService))
            {
                return new SerialDAL(_settingsService, _pluginLogger);
            }
            else
            {
                return new TCPDAL(_settingsService, _pluginLogger);
            }
        }
    }
}
