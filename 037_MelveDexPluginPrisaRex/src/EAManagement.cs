using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.PrisaRex
{
    /// <summary>
    /// Entry object the POS uses for this device. It owns the settings, the logger and the DAL
    /// shared by the EFT instances it creates.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        public event Domain.ExternalAccessoryManagement.ConnectionStatusChanged ConnectionStatusChanged;
        ConnectionStatus _connectionStatus;

        readonly ISettingsService _settingsService;
        readonly IPluginLogger _pluginLogger;
        readonly string _id;
        internal readonly IDAL DAL;

        public EAManagement(string id)
        {
            // The settings key includes the device id, so each configured terminal keeps its own
            // settings. The leading space is part of the key.
            _settingsService = Settings.CreateSettings(new SettingsService(" MelveDex.Plugin.PrisaRex-" + id));
            _id = id;
            _pluginLogger = new PluginLogger();

            // Configure RestSharp client
            IRestClient restSharpClient = new RestClient(new RequestUrl(_settingsService).Endpoint);
            IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

            DAL = new DAL(_settingsService,
                          _pluginLogger, 
                          restSharpClient, 
                          responseHandler);
        }

        /// <summary>
        /// This method performs initialization actions for the device. This action should include establishing a Connection to the Device such as pairing, starting up, initializing or any other preliminary setup steps.
        /// </summary>
        /// <returns></returns>
        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "Plugin: MelveDex.Plugin.PrisaRex");

            try
            {
                // The terminal is reached over a stateless web API, so there is nothing to open;
                // init just reports Connected.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "Init failed: " + ex);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Terminates the connection to the device. This function is used by the POS to instruct the plugin that the plugin should close any active connections between the device and the plugin. For example, if bluetooth was used, instead of pairing, the plugin should stop any communication with the device.
        /// </summary>
        /// <returns></returns>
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
                // The status is set to Disconnected on failure too, so the POS never stays marked
                // as connected after a terminate.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.WARNING, "Terminate failed: " + ex);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Loads the EFT services.
        /// </summary>
        /// <returns>The EFT services.</returns>
        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
            // Every call creates a new EFT bound to this instance and its shared settings and
            // logger.
            return new EFT(this, _settingsService, _pluginLogger, _id);
        }
        
        /// <summary>
        /// This method returns an Enum value indicating the current status of the connection between the POS and the Device.
        /// </summary>
        /// <returns></returns>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");

            try
            {
                // The terminal is not contacted, so Connected is always reported. Real terminal
                // availability shows up per transaction through the offline check.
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

        /// <summary>
        /// When called, this method will return a list of Interface Types indicating the available Plugin services.
        /// </summary>
        /// <returns></returns>
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");
            return await MelveDex.Core.InterfaceService.GetTypesAsync(this);
        }

        /// <summary>
        /// When called, this method gets the Object that implements Domain.ISettingsService
        /// </summary>
        /// <returns></returns>
        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
            return _settingsService;
        }

        /// <summary>
        /// This method allows the POS to set the LogService.
        /// </summary>
        /// <param name="logService"></param>
        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "SetLogService()");
            _pluginLogger.SetLogService(logService);
            
        }

        /// <summary>
        /// This method is used to trigger an event that reports changes to the status of the connection between the POS and the Device. When called, this method raises the ConnectionStatusChanged event.
        /// </summary>
        /// <param name="status"></param>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // The event fires only on an actual change, so repeated status checks do not flood
            // subscribers. The first Connected report always fires, because the field starts at
            // the enum's default.
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "Connection status changed to: " + status);
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    
    }
}
