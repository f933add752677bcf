/*
 * Adapts a payment terminal, reached through a WCF service client, to the host's external
 * accessory management interfaces: connection handling, software updates, properties, stored
 * transaction submission and log upload. Each operation that talks to the device first calls
 * CheckStatus, which rebuilds the client when it is missing, closing, closed, faulted or pointed
 * at an outdated IP address, and logs on when the device reports status 10. The connection state
 * is held in one field and changed only through OnConnectionStatusChanged, which also raises the
 * event. All methods of one instance share the client, the cached log upload manager id and the
 * settings service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using ZalnoNex;

namespace MelveDex.Plugin.Velletix.Standard
{
    /// <inheritdoc />
    public class EAManagement : IEAManagement, IExternalConfiguration, IProperties
    {
        /// <summary>
        /// Settings store for this instance; it supplies the IP address, port, user name, password
        /// and department id that are read each time they are needed.
        /// </summary>
        public ISettingsService SettingsService;

        /// <summary>
        /// The WCF client. It is null before InitAsync or CheckStatus first runs and again after
        /// TerminateAsync, and it is replaced with a new instance rather than reopened.
        /// </summary>
        public StandardIntegrationServiceClient Service;

        /// <summary>
        /// Last status reported to listeners; it starts as UnInitialised and is written only by
        /// OnConnectionStatusChanged.
        /// </summary>
        private ConnectionStatus connectionStatus;

        /// <summary>
        /// Filled on the first lookup by either GetPropertiesAsync or UploadLogs with the id of the
        /// first log upload manager the device returns; later calls fetch that manager by id, and
        /// the field is never cleared.
        /// </summary>
        private string logUploadManagerId;

        /// <summary>
        /// Backing field for the lazily created PluginLogger property.
        /// </summary>
        private PluginLogger _pluginLogger;

        /// <inheritdoc />
        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Gets the current IP Address
        /// </summary>
        private string IPAddress => SettingsService.GetValueString(SettingType.IPAddress);

        /// <summary>
        /// Gets the current Port Number
        /// </summary>
        private string PortNumber => SettingsService.GetValueInt(SettingType.MainPort).ToString();

        /// <summary>
        /// Gets the current endpoint
        /// </summary>
        private string Endpoint => $"http://{this.IPAddress}:{this.PortNumber}";

        /// <summary>
        /// Gets the current plugin logger.
        /// </summary>
        internal PluginLogger PluginLogger => this._pluginLogger ?? (this._pluginLogger = new PluginLogger());

        /// <summary>
        /// Initializes a new instance of the <see cref="EAManagement"/> class.
        /// </summary>
        /// <param name="id">The identifier of the EA Management.</param>
        public EAManagement(string id)
        {
            // The settings name carries the id, so an id of "3" uses "MelveDex.Plugin.Velletix-3"
            // and separate instances keep separate settings.
            this.SettingsService = Settings.CreateSettings(
                new Core.SettingsService($"MelveDex.Plugin.Velletix-{id}"));
            // UnInitialised differs from both Active and Inactive, so the first real status change
            // always passes the equality check in OnConnectionStatusChanged and raises the event.
            this.connectionStatus = ConnectionStatus.UnInitialised;
        }

        /// <inheritdoc />
        public async Task InitAsync()
        {
            this.PluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
            this.PluginLogger.Log(LoggingLevel.TRACE, "Plugin: Velletix");

            try
            {
                // The client is created only when missing; CheckStatus then replaces it if it is
                // unusable or the IP setting has changed.
                if (this.Service == null)
                {
                    this.Service = new StandardIntegrationServiceClient(
                        StandardIntegrationServiceClient.EndpointConfiguration
                            .WSHttpBinding_IStandardIntegrationService,
                        this.Endpoint);
                }

                await this.CheckStatus();
                // Not awaited: this async void method carries on after InitAsync returns, and it
                // catches its own exceptions because the catch below cannot see them.
                this.SubmitStoredTransactionsAsync();
                this.PluginLogger.Log(LoggingLevel.DEBUG, "Device loaded");
            }
            catch (Exception ex)
            {
                // CheckStatus handles its own exceptions, so errors arriving here mostly come from
                // creating the client.
                this.PluginLogger.Log(LoggingLevel.ERROR, $"Error in InitAsync: {ex}");
            }
        }

        internal async Task CheckStatus()
        {
            try
            {
                await Task.Run(
                    async () =>
                    {
                        // CommunicationState is ordered Created, Opening, Opened, Closing, Closed,
                        // Faulted, so "greater than Opened" means Closing, Closed or Faulted; a
                        // Created or Opening client is kept and used.
                        if (this.Service == null
                            || this.Service.State > CommunicationState.Opened)
                        {
                            this.Service = new StandardIntegrationServiceClient(StandardIntegrationServiceClient.EndpointConfiguration.WSHttpBinding_IStandardIntegrationService, this.Endpoint);
                            this.PluginLogger.Log(LoggingLevel.DEBUG, "Service is null, plugin not initialized. Attempting to initialize.");
                        }

                        // Only the host part of the client URI is compared with the IP setting, so
                        // changing the port alone does not trigger this rebuild.
                        if (this.Service.Endpoint.Address.Uri.Host != this.IPAddress)
                        {
                            // Ip address change detected, ensure that plugin re-initialization.
                            this.PluginLogger.Log(LoggingLevel.DEBUG, "IP address change detected, performing re-initialization.");
                            this.Service = new StandardIntegrationServiceClient(
                                StandardIntegrationServiceClient.EndpointConfiguration.WSHttpBinding_IStandardIntegrationService,
                                this.Endpoint);
                            // The new client logs off first so that the following LogOn starts a
                            // fresh session on the device at the new address.
                            await this.Service.PerformLogOffAsync();
                            await this.LogOn();
                        }

                        this.PluginLogger.Log(LoggingLevel.DEBUG, this.GetCommunicationStatus());

                        var status = await this.Service.RetrieveStatusAsync();
                        // The log message treats status 10 as logged off; after logging on, the
                        // one second delay gives the device time before the caller sends further
                        // requests.
                        if (status == 10)
                        {
                            this.PluginLogger.Log(LoggingLevel.INFO, "Logged off status detected. Attempting to log on.");
                            await this.LogOn();
                            await Task.Delay(1000);
                        }
                    });
            }
            catch (Exception ex)
            {
                // The WCF client on .NET reports a refused connection as a CommunicationException
                // around the HTTP error; it is the unreachable endpoint handled below.
                if (ex.GetType() == typeof(CommunicationException) && ex.InnerException is System.Net.Http.HttpRequestException) ex = new EndpointNotFoundException(ex.Message, ex);
                // Only an unreachable endpoint marks the connection Inactive; other failures,
                // including an EAException thrown by LogOn, are only passed to the error handler.
                if (ex is EndpointNotFoundException)
                {
                    this.OnConnectionStatusChanged(
                        ConnectionStatus.Inactive);
                }

                // The same "InitAsync()" label is used whichever public method called CheckStatus.
                ErrorHandler.ProcessException(ex, "InitAsync()", this.PluginLogger);
            }
        }

        /// <inheritdoc />
        public async Task UpdateAsync(Configuration config)
        {
            this.PluginLogger.Log(LoggingLevel.TRACE, "UpdateAsync()");
            // Bounds the status polling after a log off to five reads with a one second pause
            // after each read that isn't 10.
            const int maxAttempts = 5;

            try
            {
                await this.CheckStatus();
                var updates = await this.Service.RetrieveUpdateManagersAsync();

                foreach (var update in updates)
                {
                    // Only the first pending entry of each update manager is used.
                    var pendingUpdate = update?.PendingUpdateInformation.FirstOrDefault();
                    if (pendingUpdate == null)
                    {
                        this.PluginLogger.Log(LoggingLevel.DEBUG, "No pending Updates");
                        // This exception is caught by the catch at the end of the method, so
                        // processing stops for all remaining managers and the caller sees no
                        // exception.
                        throw new EAException(
                            EAException.EAErrorCode.Unknown,
                            "No pending updates");
                    }

                    var status = await this.Service.RetrieveStatusAsync();
                    // Installing requires status 10, so the device is logged off first and then
                    // polled.
                    if (status != 10)
                    {
                        await this.Service.PerformLogOffAsync();
                        for (var i = 0; i < maxAttempts; i++)
                        {
                            status = await this.Service.RetrieveStatusAsync();
                            if (status == 10)
                            {
                                // A read of 10 only skips the delay: the loop still runs all five
                                // iterations, and the check below uses the status from the last
                                // read.
                                continue;
                            }

                            await Task.Delay(1000);
                        }

                        if (status != 10)
                        {
                            this.PluginLogger.Log(LoggingLevel.ERROR, $"Core status needs to be 10, now it is: {status}");

                            throw new EAException(
                                    EAException.EAErrorCode.ConfigurationError,
                                    "Could not update the terminal");
                        }
                    }

                    // The update is refused until its earliest application date is strictly in the
                    // past; an update dated exactly now is still refused.
                    if (pendingUpdate.EarliestApplicationDate >= DateTime.Now)
                    {
                        this.PluginLogger.Log(
                            LoggingLevel.ERROR,
                            $"Earliest application update date has not passed, EarliestApplicationDate: {pendingUpdate.EarliestApplicationDate}");

                        throw new EAException(
                            EAException.EAErrorCode.SessionInProgress,
                            $"Update is not due until {pendingUpdate.EarliestApplicationDate}"
                            + pendingUpdate.EarliestApplicationDate);
                    }

                    // The install request copies the pending entry field by field and is sent
                    // under the id of its update manager.
                    InstallUpdateDetails installDetails = new InstallUpdateDetails();
                    installDetails.DeviceId = pendingUpdate.DeviceId;
                    installDetails.DeviceTypeId = pendingUpdate.DeviceTypeId;
                    installDetails.DownloadType = pendingUpdate.DownloadType;
                    installDetails.EarliestApplicationDate = pendingUpdate.EarliestApplicationDate;
                    installDetails.LatestApplicationDate = pendingUpdate.LatestApplicationDate;
                    installDetails.Version = pendingUpdate.Version;
                    await this.Service.StartInstallUpdateAsync(update.Id.ToString(), installDetails);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so a failed update looks like a completed
                // call to the caller.
                ErrorHandler.ProcessException(ex, "UpdateAsync()", this.PluginLogger);
            }
        }

        /// <inheritdoc />
        public async Task TerminateAsync()
        {
            this.PluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");

            await Task.Run(
                () =>
                {
                    try
                    {
                        // Dropping the client makes the next CheckStatus build a new one.
                        this.Service = null;
                        this.OnConnectionStatusChanged(
                            ConnectionStatus.Inactive);
                        this.PluginLogger.Log(LoggingLevel.DEBUG, "Device unloaded");
                    }
                    catch (Exception ex)
                    {
                        this.OnConnectionStatusChanged(
                            ConnectionStatus.Inactive);

                        ErrorHandler.ProcessException(
                            ex,
                            "TerminateAsync",
                            this.PluginLogger);
                    }
                });
        }

        /// <inheritdoc />
        public IEFT GetEFT()
        {
            this.PluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");

            // The EFT object receives this instance, so it shares this client and connection
            // state.
            return new EFT(this);
        }

        /// <inheritdoc />
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            this.PluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");

            try
            {
                // Returns the cached field without contacting the device; the value is only as
                // fresh as the last OnConnectionStatusChanged call.
                return Task.Run(() => this.connectionStatus);
            }
            catch (Exception ex)
            {
                this.PluginLogger.Log(
                    LoggingLevel.WARNING,
                    "GetConnectionStatusAsync() failed: " + ex);
                this.OnConnectionStatusChanged(
                    ConnectionStatus.Inactive);
                return Task.Run(() => ConnectionStatus.Inactive);
            }
        }

        /// <inheritdoc />
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            this.PluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");

            return await InterfaceService.GetTypesAsync(this);
        }

        /// <inheritdoc />
        public ISettingsService GetSettingsService()
        {
            this.PluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");

            return this.SettingsService;
        }

        /// <inheritdoc />
        public void SetLogService(ILogService logService)
        {
            this.PluginLogger.Log(LoggingLevel.TRACE, "SetLogService()");
            this.PluginLogger.SetLogService(logService);
        }

        /// <inheritdoc />
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Repeated reports of the same status are ignored, so listeners see each change once.
            if (status == this.connectionStatus)
            {
                return;
            }

            this.PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status);
            // The field is updated before the event fires, so a handler that calls
            // GetConnectionStatusAsync sees the new value.
            this.connectionStatus = status;
            this.ConnectionStatusChanged?.Invoke(status);
        }

        /// <inheritdoc />
        public async Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            try
            {
                this.PluginLogger.Log(LoggingLevel.TRACE, "GetPropertiesAsync()");
                await this.CheckStatus();
                // Dictionary.Add throws on a repeated key, so a second pending entry, or a manager
                // with no entries after one that had some, makes Add throw and the method returns
                // null.
                var properties = new Dictionary<EAMProperties, string>();

                var updates = await this.Service.RetrieveUpdateManagersAsync();
                foreach (var update in updates)
                {
                    if (update.PendingUpdateInformation != null)
                    {
                        foreach (var pending in update.PendingUpdateInformation)
                        {
                            // Pending Updates
                            properties.Add(EAMProperties.Status, "PENDING UPDATE");
                            properties.Add(EAMProperties.TerminalId, "Device ID: " + pending.DeviceId);
                            properties.Add(EAMProperties.Type, "Download Type: " + pending.DownloadType);
                            properties.Add(EAMProperties.UpdateEarliestDate, pending.EarliestApplicationDate.ToString());
                            properties.Add(EAMProperties.UpdateLatestDate, pending.LatestApplicationDate.ToString());
                            properties.Add(EAMProperties.Version, "Version: " + pending.Version);
                        }
                    }

                    // A manager whose pending list is empty reports "NO PENDING UPDATES" as the
                    // Status value.
                    if (update.PendingUpdateInformation.Length == 0)
                    {
                        properties.Add(EAMProperties.Status, "NO PENDING UPDATES");
                    }
                }

                // With no update managers at all, Status is still filled in.
                if (updates.Length == 0)
                {
                    properties.Add(EAMProperties.Status, "NO PENDING UPDATES");
                }

                ZalnoNex.LogUploadManager logUploadManager;
                // This lookup matches the one in UploadLogs, and both fill the same cached id, so
                // whichever runs first decides which manager later calls use.
                if (string.IsNullOrEmpty(this.logUploadManagerId))
                {
                    logUploadManager = (await this.Service.RetrieveLogUploadManagersAsync()).FirstOrDefault();
                    this.logUploadManagerId = logUploadManager.Id.ToString();
                }
                else
                {
                    logUploadManager = await this.Service.RetrieveLogUploadManagerAsync(this.logUploadManagerId);
                }

                // For example, a status of 2 at 40 percent gives "Log upload status: status code 2
                // (<message for 2>), 40% uploaded", with the message text coming from
                // LogUploadManagerStatus.
                properties.Add(
                    EAMProperties.TerminalLogUploadStatus,
                    $"Log upload status: status code {logUploadManager.Status} ({LogUploadManagerStatus.GetStatusMessage(logUploadManager.Status)}), {logUploadManager.ProgressPercentage}% uploaded");

                var logString = "Properties:";
                foreach (var kvp in properties)
                {
                    logString += $"\n{kvp.Key} = {kvp.Value}";
                }

                this.PluginLogger.Log(LoggingLevel.DEBUG, logString);

                return properties;
            }
            catch (Exception ex)
            {
                // Any failure, including a duplicate key or a device error, is logged under the
                // "InitAsync()" label and turned into a null result, so callers must check for
                // null.
                ErrorHandler.ProcessException(ex, "InitAsync()", this.PluginLogger);
                return null;
            }
        }

        /// <inheritdoc />
        public async Task SetPropertyAsync(EAMProperties property, string value)
        {
            // Only the log upload time span can be set; this and the parse failure below are
            // thrown to the caller rather than logged.
            if (property != EAMProperties.TerminalLogUploadTimeSpan)
            {
                throw new EAException(
                    EAException.EAErrorCode.NotSupported,
                    $"SetProperty {property} is not supported by Velletix");
            }

            // The value is a whole number of hours: "24" uploads the device logs from the last 24
            // hours, and text such as "1.5" fails to parse.
            if (int.TryParse(value, out int hours))
            {
                await this.CheckStatus();
                await this.UploadLogs(hours);
            }
            else
            {
                throw new EAException(
                    EAException.EAErrorCode.MissingInformation,
                    $"{value} is not a valid number.");
            }
        }

        private async Task LogOn()
        {
            try
            {
                this.PluginLogger.Log(LoggingLevel.TRACE, "Performing log on.");
                // Credentials are read from settings at each log on, so changes to settings apply
                // at the next log on without recreating the client.
                LogOnDetails logonDetails = new LogOnDetails
                {
                    LogOnId = this.SettingsService.GetValueString(SettingType.UserName),
                    LogOnPassword = this.SettingsService.GetValueString(SettingType.Password),
                    MerchantDepartmentId = this.SettingsService
                        .GetValueInt(SettingType.DepartmentId)
                };

                await this.Service.PerformLogOnAsync(logonDetails);

                this.PluginLogger.Log(LoggingLevel.INFO, "Log on successful.");
                // A successful log on is the only place that reports Active.
                this.OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (EndpointNotFoundException ex)
            {
                this.PluginLogger.Log(LoggingLevel.ERROR, "Error in log on: " + ex);

                // An unreachable endpoint is rethrown as FailedToConnect without the original
                // exception and without changing the connection status.
                throw new EAException(
                    EAException.EAErrorCode.FailedToConnect,
                    "Could not establish connection with the terminal");
            }
            catch (Exception e)
            {
                // The status is read only for the log entry below; if this call fails as well, its
                // exception replaces the EAException thrown below.
                int coreStatus = await this.Service.RetrieveStatusAsync();

                this.PluginLogger.Log(
                    LoggingLevel.ERROR,
                    "Error in log on: " + e);

                this.PluginLogger.Log(
                    LoggingLevel.INFO,
                    "Axept CoreStatus: " + coreStatus);

                this.OnConnectionStatusChanged(ConnectionStatus.Inactive);

                throw new EAException(
                    EAException.EAErrorCode.FailedToConnect,
                    "Could not establish connection with the terminal",
                    e);
            }
        }

        /// <summary>
        /// Runs without being awaited from InitAsync, and every failure is logged inside, so
        /// nothing reaches the caller.
        /// </summary>
        private async void SubmitStoredTransactionsAsync()
        {
            try
            {
                this.PluginLogger.Log(LoggingLevel.TRACE, "SubmitStoredTransactionsAsync()");
                var transactions = await this.Service.RetrieveTransactionStorageManagersAsync();
                // Only the first transaction storage manager returned by the device is checked.
                var transactionStorageManager = transactions.FirstOrDefault();

                var storedTransactions = transactionStorageManager.OutstandingTransactionSummarySubmissions;

                this.PluginLogger.Log(LoggingLevel.DEBUG, $"Stored transactions on device: {storedTransactions}");

                // Zero or a negative count means there is nothing to submit.
                if (storedTransactions <= 0)
                {
                    return;
                }

                this.PluginLogger.Log(LoggingLevel.DEBUG, $"Submitting stored transactions. TransactionStorageManager status: {transactionStorageManager.SubmissionStatus}");

                int coreStatus = await this.Service.RetrieveStatusAsync();

                // Submission starts only when the device reports status 10 or 12; other values are
                // logged as a warning and are not retried here.
                if (coreStatus == 10 || coreStatus == 12)
                {
                    var submission = new StoredTransactionSubmissionDetails()
                    {
                        PerformFullSettlement = true
                    };

                    await this.Service.StartStoredTransactionSubmissionAsync(submission);

                    // SubmissionStatus is read from the object fetched before the submission
                    // started; it is not fetched again.
                    this.PluginLogger.Log(LoggingLevel.DEBUG, $"Stored transaction submission finished. TransactionStorageManager status: {transactionStorageManager.SubmissionStatus}");
                }
                else
                {
                    this.PluginLogger.Log(LoggingLevel.WARNING, $"Currently unable to submit stored transactions. Invalid CoreStatus: {coreStatus}. Try again later.");
                }
            }
            catch (Exception ex)
            {
                this.PluginLogger.Log(
                    LoggingLevel.ERROR,
                    $"Something went wrong when checking for stored transactions: {ex}");
            }
        }

        private async Task UploadLogs(int hours)
        {
            await Task.Run(async () =>
            {
                // Log upload
                var fromDate = DateTime.Now.AddHours(hours * -1);
                var toDate = DateTime.Now;

                this.PluginLogger.Log(LoggingLevel.DEBUG, $"Uploading logs from {fromDate} to {toDate}");

                ZalnoNex.LogUploadManager logUploadManager;
                // This lookup is shared with GetPropertiesAsync through the cached id.
                if (string.IsNullOrEmpty(this.logUploadManagerId))
                {
                    logUploadManager = (await this.Service.RetrieveLogUploadManagersAsync()).FirstOrDefault();
                    this.logUploadManagerId = logUploadManager.Id.ToString();
                }
                else
                {
                    logUploadManager = await this.Service.RetrieveLogUploadManagerAsync(this.logUploadManagerId);
                }

                var details = new LogUploadDetails
                {
                    InclusiveFromDateTime = fromDate,
                    InclusiveToDateTime = toDate
                };

                // The request only starts the upload; progress is reported later through the log
                // upload manager status shown by GetPropertiesAsync.
                await this.Service.StartUploadLogDataAsync(details);
            });
        }

        private string GetCommunicationStatus()
        {
            // Produces the text that CheckStatus writes to the debug log before it queries the
            // device.
            switch (this.Service.State)
            {
                case CommunicationState.Closed:
                    return "Service is closed";
                case CommunicationState.Closing:
                    return "Service is closing";
                case CommunicationState.Created:
                    return "Service is created";
                case CommunicationState.Faulted:
                    return "Service is faulted";
                case CommunicationState.Opened:
                    return "Service is opened";
                case CommunicationState.Opening:
                    return "Service is opening";
                // Only reached for values outside the six named states, which then produce an
                // empty log entry.
                default:
                    return string.Empty;
            }
        }
    }
}
