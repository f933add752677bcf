// The switch's accessory manager base (missing from the first commit): what a VelneMex plugin such
// as the iPP one derives from. It holds the transport, the settings the builders read, logging,
// the connection status and the terminal properties.
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Velnemex.Switch.JsonRequest;
using MelveDex.Plugin.Velnemex.Switch.JsonResponse;

namespace MelveDex.Plugin.Velnemex.Switch
{
    /// <summary>
    /// Subclasses supply start-up, reconnect, shutdown, the EFT and the barcode reader; this base
    /// supplies settings, logging, properties, the TMS update and the open-send-close request path.
    /// </summary>
    public abstract class EAManagementSwitch : IProperties, IExternalConfiguration
    {
        protected internal readonly IDAL dal;
        protected internal readonly ISettingsService settingsService;
        protected internal readonly IKeyValueStoreService keyValueStoreService;
        /// <summary>
        /// Starts UnInitialised and nothing in this class changes it; a subclass updates it and
        /// raises the change through OnConnectionStatusChanged.
        /// </summary>
        protected internal ConnectionStatus connectionStatus = ConnectionStatus.UnInitialised;
        /// <summary>
        /// Initialised before the constructor body runs, so the DAL below can be given its log
        /// handle immediately.
        /// </summary>
        protected internal readonly PluginLogger pluginLogger = new PluginLogger();

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Raised with each progress text of a running transaction; the EFT's ProgressUpdate event
        /// is this one.
        /// </summary>
        internal event EFTProgressUpdate ProgressUpdate;

        protected EAManagementSwitch(IDAL dal, ISettingsService settingsService, IKeyValueStoreService keyValueStoreService)
        {
            this.dal = dal;
            this.settingsService = settingsService;
            this.keyValueStoreService = keyValueStoreService;
            // A null dal throws NullReferenceException here, before any setting is registered.
            dal.SetLogger(pluginLogger.GetLogHandle());

            // The values the request and response builders read.
            settingsService.AddSetting(new Setting(SettingType.POSId, "POS Id (sent to the terminal)", "1",
                DataType.String, SettingsService.ValidateString, required: false));
            // Required, default 40, and checked by ValidateReceiptLineWidth; the POS id defaults
            // to "1" and is optional.
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Receipt line width", 40,
                DataType.Int, SettingsService.ValidateReceiptLineWidth, required: true));
            // This and the merchant id accept any value, since their validators always return
            // true.
            settingsService.AddSetting(new Setting(SettingType.UserFieldOnReceipt, "User field on receipt", "",
                DataType.String, value => true, required: false));
            settingsService.AddSetting(new Setting(SettingType.MerchantID, "Merchant Id (optional)", "",
                DataType.String, value => true, required: false));
            // These are static fields: every manager constructed overwrites them, so with two
            // managers in one process the builders read the settings of the last one built.
            RequestBuilder.settingsService = settingsService;
            ResponseBuilder.settingsService = settingsService;
        }

        public abstract Task InitAsync();

        public abstract Task ReconnectAsync();

        public abstract Task TerminateAsync();

        public abstract IBarcodeReaderService GetBarcodeReaderService();

        public abstract IEFT GetEFT();

        public ISettingsService GetSettingsService()
        {
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            pluginLogger.SetLogService(logService);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            // The feature list is computed from this object, so a subclass's extra interfaces are
            // included.
            return await InterfaceService.GetTypesAsync(this);
        }

        public void Log(LoggingLevel level, string message)
        {
            pluginLogger.Log(level, message);
        }

        protected void OnConnectionStatusChanged(ConnectionStatus status)
        {
            ConnectionStatusChanged?.Invoke(status);
        }

        /// <summary>
        /// Handed to the DAL as the progress callback, so terminal messages reach ProgressUpdate
        /// subscribers.
        /// </summary>
        protected internal void OnProgressUpdate(string message)
        {
            ProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// Opens a connection, sends one request, waits for its reply and closes.
        /// </summary>
        internal async Task<string> SendRequestAsync(string rawRequest)
        {
            // Opened outside the try: if opening throws, CloseConnection is not called; once open,
            // the finally closes it even when the send fails, and the exception still propagates.
            dal.OpenConnection(settingsService);
            try
            {
                return await dal.ProcessTransactionAsync(rawRequest, OnProgressUpdate);
            }
            finally
            {
                dal.CloseConnection();
            }
        }

        public async Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            Log(LoggingLevel.INFO, "GetPropertiesAsync()");
            var rawResponse = await SendRequestAsync(RequestBuilder.CreateGetProperties());
            return ResponseBuilder.ProcessGetPropertiesResponse(rawResponse, pluginLogger);
        }

        public Task SetPropertyAsync(EAMProperties property, string value)
        {
            // Not async, so the exception is thrown directly by the call instead of through a
            // faulted task.
            throw new EAException(EAException.EAErrorCode.NotSupported, "Properties can't be set on the terminal");
        }

        /// <summary>
        /// Asks the terminal for a TMS (terminal management) update; a reply of type "not_ok" fails.
        /// </summary>
        public async Task UpdateAsync(Configuration config = null)
        {
            Log(LoggingLevel.INFO, "UpdateAsync()");
            var rawResponse = await SendRequestAsync(RequestBuilder.CreateUpdateRequest(pluginLogger));
            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonBaseResponse>(rawResponse);
            // Any message_type other than "ok" fails, including a missing one or a reply that
            // deserialises to null; the raw reply goes into the exception text, and malformed JSON
            // throws from DeserializeObject before this check.
            if (response?.message_type != "ok")
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "The terminal refused the TMS update: " + rawResponse);
        }
    }
}
