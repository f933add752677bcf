using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Transbank.Standard
{
    /// <summary>
    /// Encompasses the required communication and lifecycle management that is needed to support the plugin's EFT, PED, and Reports interface.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Holds the last status that was raised; OnConnectionStatusChanged compares against it so
        /// that only real changes fire the event.
        /// </summary>
        private ConnectionStatus connectionStatus;
        private ISettingsService settingsService;
        internal DAL DAL;

        private PluginLogger _pluginLogger;
        /// <summary>
        /// The logger is created on first use, so SetLogService and the EFT instances share one
        /// instance.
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
        /// The event triggered if connection status changes.
        /// </summary>
        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Constructs a new EAManagement object
        /// </summary>
        /// <param name="id">Engine ID</param>
        public EAManagement(string id)
        {
            connectionStatus = ConnectionStatus.UnInitialised;
            // The settings key is built from the engine id, including the leading space inside the
            // string.
            settingsService = Settings.CreateSettings(new SettingsService($" MelveDex.Plugin.Transbank.Standard-{id}"));
        }

        /// <summary>
        /// Initializes the plugin for its connection and communication.
        /// </summary>
        public Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            PluginLogger.Log(LoggingLevel.DEBUG, "Plugin: MelveDex.Plugin.Transbank.Standard");

            try
            {
                // A second InitAsync call while DAL exists changes nothing; TerminateAsync clears
                // DAL so that a later init opens a new connection.
                if (DAL == null)
                {
                    PluginLogger.Log(LoggingLevel.INFO, "Initializing plugin");
                    DAL = new DAL(this);

                    // If Open returns false, DAL stays assigned, so later InitAsync calls do not
                    // retry and only log that the plugin is already initialized.
                    if (DAL.Open())
                    {
                        OnConnectionStatusChanged(ConnectionStatus.Active);
                    }
                    else
                    {
                        OnConnectionStatusChanged(ConnectionStatus.Undefined);
                    }
                }
                else
                {
                    PluginLogger.Log(LoggingLevel.INFO, "Plugin already initialized");
                }
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so InitAsync always completes successfully;
                // callers must read the connection status to learn whether the terminal was
                // reached.
                PluginLogger.Log(LoggingLevel.WARNING, "Something failed in Init: " + ex);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Terminates the plugin and closes the associated com port.
        /// </summary>
        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");

            try
            {
                DAL?.Close();
                DAL = null;
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // Reports disconnected even when Close throws, but DAL is not cleared on this
                // path.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                PluginLogger.Log(LoggingLevel.WARNING, "Something failed in Terminate: " + ex);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The EFT interface.
        /// </summary>
        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            // Returns a new EFT on every call; each one reads the shared DAL through this
            // instance.
            return new EFT(this);
        }

        /// <summary>
        /// Gets the connection status.
        /// </summary>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");

            try
            {
                // The status is read when the task runs, not when the method is called.
                return Task.Run(() => connectionStatus);
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.WARNING, "GetConnectionStatusAsync() failed: " + ex);
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }

        /// <summary>
        /// Gets the features supported by this plugin.
        /// </summary>
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        /// <summary>
        /// Get the settings needed for the plugin to work (e.g. COM port, settings for EFT, and so on).
        /// </summary>
        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return settingsService;
        }


        /// <summary>
        /// Allows the plugin logging service to be set from the calling application
        /// </summary>
        /// <param name="logService">Reference to the log service that will be used for log messages</param>
        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// Sends the connection status change notification to the MelveDex Engine
        /// </summary>
        /// <param name="status"></param>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // A repeated status is neither logged nor raised.
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.TRACE, "Connection status changed to: " + status.ToString());
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
