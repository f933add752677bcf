/*
 * Connects the plugin host to a payment terminal. Each instance keys its settings and local store
 * by the id passed in, and sends requests through a data-access layer that shares the plugin's
 * logger. Operations that talk to the terminal open a connection with ConnectAsync, send requests
 * through DAL, then close the connection again, usually in a finally block. The last known
 * connection status is kept in a field, and ConnectionStatusChanged is raised only when that
 * status actually changes.
 */
namespace MelveDex.Plugin.NetworkInternational
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using MelveDex.Core;
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Domain.ExternalAccessoryManagement;

    /// <summary>
    /// Network International External Accessory Management class.
    /// </summary>
    /// <seealso cref="IEAManagement" />
    public class EAManagement : IEAManagement, IExternalConfiguration
    {
        /// <summary>
        /// Starts at the enum's default value, so a first report equal to that default raises no
        /// event.
        /// </summary>
        private ConnectionStatus connectionStatus;

        private readonly ISettingsService settingsService;

        internal DAL DAL;

        /// <summary>
        /// The local store.
        /// </summary>
        public LocalStore LocalStore;

        private PluginLogger _pluginLogger;

        internal PluginLogger PluginLogger
        {
            get
            {
                // Created on first access, so the constructor can hand the logger to DAL before
                // anything else has used it.
                if (this._pluginLogger == null)
                {
                    this._pluginLogger = new PluginLogger();
                }

                return this._pluginLogger;
            }
        }

        internal bool scanPED
        {
            // Read from the settings service on every access rather than cached, so a changed
            // setting is seen at once.
            get { return this.settingsService.GetValueBool(SettingType.ScanPED); }
        }

        /// <inheritdoc />
        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="EAManagement"/> class.
        /// </summary>
        /// <param name="id">The unique key for the plugin instance.</param>
        public EAManagement(string id)
        {
            // Both the settings and the local store use this name, so instances with different ids
            // keep separate data; for example, id "A" gives
            // "MelveDex.Plugin.NetworkInternational-A".
            string settingStoreName = $"MelveDex.Plugin.NetworkInternational-{id}";

            var rawSettings = new SettingsService(settingStoreName);

            this.settingsService = MelveDex.Plugin.NetworkInternational.Settings.CreateSettings(rawSettings);

            // DAL logs through the same logger instance that this class exposes, so a log service
            // set later through SetLogService reaches DAL too.
            this.DAL = new DAL(this.PluginLogger);

            this.LocalStore = new LocalStore(settingStoreName);
        }

        /// <inheritdoc />
        public async Task InitAsync()
        {
            this.PluginLogger.Log(LoggingLevel.DEBUG, nameof(this.InitAsync) + "()");
            this.PluginLogger.Log(LoggingLevel.DEBUG, "Plugin: Network International");

            try
            {
                // Only probes the terminal and then closes; an EngineException is swallowed so
                // initialisation completes even when the terminal is unreachable.
                await this.ConnectAsync().ConfigureAwait(false);
                await this.DAL.CloseAsync().ConfigureAwait(false);
            }
            catch (EngineException)
            {
                // ignored
            }
        }

        internal async Task ConnectAsync()
        {
            try
            {
                // Address and port are read on every call, so edited settings apply from the next
                // connection attempt.
                await this.DAL.ConnectAsync(
                    this.settingsService.GetValueString(SettingType.IPAddress),
                    this.settingsService.GetValueInt(SettingType.MainPort)
                ).ConfigureAwait(false);

                this.OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (EngineException e)
            {
                this.PluginLogger.Log(LoggingLevel.ERROR,
                    $"{EAException.EAErrorCode.FailedToConnect}: {e.Message} - Check connection to NGPAS");
                // An EngineException is rethrown unchanged and leaves the recorded status as it
                // was.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure marks the connection Inactive and is wrapped as
                // FailedToConnect, keeping the original as the inner exception.
                this.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                this.PluginLogger.Log(LoggingLevel.ERROR,
                    $"{EAException.EAErrorCode.FailedToConnect}: {e.Message} - Check connection to NGPAS");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal", e);
            }
        }

        /// <inheritdoc />
        public async Task UpdateAsync(Configuration config)
        {
            this.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(this.UpdateAsync)}()");

            try
            {
                // Connects, sends the update request and logs the raw response.
                await this.ConnectAsync().ConfigureAwait(false);

                var request = RequestHandler.CreateUpdatePedRequest();

                var response = await this.DAL.SendAndReceive(request).ConfigureAwait(false);

                this.PluginLogger.Log(LoggingLevel.INFO, response);
            }
            catch (EngineException e)
            {
                // An EngineException is logged but not rethrown, so the caller sees success.
                this.PluginLogger.Log(LoggingLevel.ERROR, "Error in UpdateAsync: " + e);
            }
            catch (Exception e)
            {
                this.PluginLogger.Log(LoggingLevel.ERROR, "Error in UpdateAsync: " + e);
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Something whent wrong when updating the terminal", e);
            }
            finally
            {
                // Runs on success and on failure, so the connection is never left open by this
                // method.
                await this.DAL.CloseAsync().ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task TerminateAsync()
        {
            this.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(this.TerminateAsync)}()");
            await this.DAL.CloseAsync().ConfigureAwait(false);
            // Raises the event only if the status was not already Inactive.
            this.OnConnectionStatusChanged(ConnectionStatus.Inactive);
        }

        /// <inheritdoc />
        public IEFT GetEFT()
        {
            this.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(this.GetEFT)}()");
            // Returns a new EFT object on every call, each bound to this instance.
            return new EFT(this);
        }

        /// <inheritdoc />
        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            this.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(this.GetConnectionStatusAsync)}()");
            try
            {
                // A status check is a full round trip: connect, send the connect request, then
                // request and process the terminal status.
                await this.ConnectAsync().ConfigureAwait(false);

                await this.DAL.SendAndReceive(RequestHandler.CreateConnectRequest())
                    .ConfigureAwait(false);

                var response = await this.DAL.SendAndReceive(RequestHandler.CreateGetStatusRequest()).ConfigureAwait(false);

                // The processed result is discarded; a failure while processing still lands in a
                // catch and marks the status Inactive.
                _ = ResponseHandler.ProcessStatusResponse(response, this.PluginLogger);

                this.OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (EngineException)
            {
                this.OnConnectionStatusChanged(ConnectionStatus.Inactive);
            }
            catch (Exception)
            {
                this.OnConnectionStatusChanged(ConnectionStatus.Inactive);
            }
            finally
            {
                await this.DAL.CloseAsync();
            }

            // Holds the status set during this call: Active only if every step succeeded,
            // otherwise Inactive.
            return this.connectionStatus;
        }

        /// <inheritdoc />
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            this.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(this.GetPluginFeaturesAsync)}()");
            return await InterfaceService.GetTypesAsync(this);
        }

        /// <inheritdoc />
        public ISettingsService GetSettingsService()
        {
            this.PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return this.settingsService;
        }

        /// <inheritdoc />
        public void SetLogService(ILogService logService)
        {
            this.PluginLogger.Log(LoggingLevel.DEBUG, nameof(this.SetLogService) + "()");
            this.PluginLogger.SetLogService(logService);
        }

        /// <inheritdoc />
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Repeated reports of the same status are ignored, so subscribers are notified only
            // when the value changes.
            if (status != this.connectionStatus)
            {
                this.PluginLogger.Log(LoggingLevel.TRACE, $"Connection status changed to: {status}");
                this.connectionStatus = status;
                this.ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
