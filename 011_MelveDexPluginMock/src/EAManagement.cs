using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Mock
{
    /// <summary>
    /// Class <c>EAManagement</c> manages all sub device
    /// classes and definitions
    /// </summary>
    public class EAManagement : IEAManagement, IBarcodeReader, ILineItems, IPrinter, IPairOnTerminal, IPair, IMobile, IProperties, IExternalConfiguration, IPairOnPOS, IReader, ICaptureCustomerData
    {
        private ISettingsService settingsService;
        private KeyValueStoreService keyValueStoreService;
        private ConnectionStatus connectionStatus;
        private PluginLogger _pluginLogger;
        /// <summary>
        /// Read from settings on every use, so a changed delay applies from the next call. With the
        /// default of 3000, pairing waits about 6 seconds because it delays twice.
        /// </summary>
        private int delayTime => settingsService.GetValueInt(SettingType.DelayValue);
        internal PluginLogger PluginLogger
        {
            get
            {
                // Created on first use, so SetLogService and every log call before it work with
                // the same instance.
                if (_pluginLogger == null)
                {
                    _pluginLogger = new PluginLogger();
                }
                return _pluginLogger;
            }
        }

        /// <summary>
        /// EAManagement constructor <c>EAManagement</c>
        /// </summary>
        public EAManagement(string id)
        {
            CreateSettings(id);
            // Set directly so construction raises no ConnectionStatusChanged event. The first
            // InitAsync then does raise one, because Active differs from UnInitialised.
            connectionStatus = ConnectionStatus.UnInitialised;
        }

        public event PairingEventHandler PairingCodeCreated;
        public event ConnectionStatusChanged ConnectionStatusChanged;
        public event PrintingStatus PrintingEvent
        {
            // Handlers added here are discarded, so no printing status is ever delivered to them.
            add { }
            remove { }
        }

        /// <summary>
        /// Method <c>PairDeviceAsync</c> runs pair logic with external device and returns pair success.
        /// </summary>
        public async Task<bool> PairDeviceAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "PairDeviceAsync()");
            await Task.Delay(delayTime);

            // The upper bound is exclusive, so codes range from 0000 to 9998. D4 pads with zeros,
            // so 7 becomes "0007".
            var code = new Random().Next(0000, 9999).ToString("D4");
            OnPairingCodeCreated(code);
            await Task.Delay(delayTime);
            //Do get pairing key
            var pairResponse = this.keyValueStoreService.GetString(SettingType.AdminKey.ToString(), "");
            // Only the presence of the stored key is logged, never its value.
            PluginLogger.Log(LoggingLevel.DEBUG, "Pairing key present: " + !string.IsNullOrEmpty(pairResponse));
            // The fixed token replaces any stored key on every pairing, and the result is always
            // true.
            this.keyValueStoreService.AddOrUpdateString(SettingType.AdminKey.ToString(), "1234-abcd-test-token");
            return await Task.Run(() => { return true; });
        }

        private void OnPairingCodeCreated(string pin)
        {
            PairingCodeCreated?.Invoke(pin);
        }

        /// <summary>
        /// Method <c>UnpairDeviceAsync</c> runs unpair logic with external device
        /// and returns unpair success
        /// </summary> 
        public async Task<bool> UnpairDeviceAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "UnpairDeviceAsync()");
            return await Task.Run(() => { return true; });
        }

        /// <summary>
        /// Method <c>GetConnectionStatusAsync</c> returns connection status with external device.
        /// </summary>
        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");
            // Returns the last value set by OnConnectionStatusChanged, or UnInitialised before any
            // change.
            return await Task.Run(() => { return connectionStatus; });
        }

        /// <summary> 
        /// Method <c>GetSettingsService</c> returns the settings service of the plugin
        /// </summary>
        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return settingsService;
        }

        /// <summary> 
        /// Method <c>InitAsync</c> runs init logic for External Device.
        /// </summary>
        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            OnConnectionStatusChanged(ConnectionStatus.Active);
            await Task.Delay(delayTime);
        }

        /// <summary> Method <c>TerminateAsync</c> runs termination logic for EAManagement
        /// </summary>
        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
            OnConnectionStatusChanged(ConnectionStatus.Inactive);
            // Returns a completed task because there is nothing to wait for.
            return Task.FromResult(0);
        }
        private void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Repeated calls with the same status raise no event. Calling InitAsync twice notifies
            // subscribers only once.
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status.ToString());
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        /// <summary> Method <c>EnteringBackgroundAsync</c> is not implemented
        /// </summary>
        public async void EnteringBackgroundAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "EnteringBackgroundAsync()");
            await Task.Run(() => { });

        }

        /// <summary> Method <c>EnteringForegroundAsync</c> is not implemented
        /// </summary>
        public async void EnteringForegroundAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "EnteringForegroundAsync()");
            await Task.Run(() => { });
        }

        /// <summary> Method <c>GetEFT</c> returns an IEFT instance.
        /// </summary>
        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            return new EFT(this);
        }

        /// <summary> Method <c>GetBarcodeReaderService</c> returns an IBarcodeReaderService instance.
        /// </summary> 
        public IBarcodeReaderService GetBarcodeReaderService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetBarcodeReaderService()");
            // Each call returns a new reader, so scan mode and BarcodeRead subscribers are not
            // shared between calls.
            return new BarcodeReader(PluginLogger);
        }

        public async Task<ReaderResponse> ReadAsync(ReaderRequest readerRequest)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "ReadAsync()");
            PluginLogger.Log(LoggingLevel.TRACE, "Request: "+ readerRequest.ToString());
            // The response is built before the delay, so the delay only affects when the caller
            // receives it.
            var readerResponse = MockData.GetReaderResponse(readerRequest);
            await Task.Delay(delayTime);
            PluginLogger.Log(LoggingLevel.TRACE, "Response: "+ readerResponse.ToString());
            return readerResponse;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.SetLogService(logService);
        }

        //Setup all settings displayed in the app settings
        private void CreateSettings(string id)
        {
            // Both services are built from the same store name, derived from the id. Different ids
            // keep their settings apart.
            settingsService = new SettingsService(new KeyValueStoreService("MelveDex.Plugin.Mock-" + id));
            keyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.Mock-" + id);

            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "Mock is a test plugin and does not connect to any device. This is only for testing what responses are possible from the EFT", DataType.String, p => true, true, false, true));
            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", new DateTime(2016, 1, 10), DataType.Date, SettingsService.ValidateDate, true, false, true));
            // The delay is in milliseconds. Every mock call that waits uses this value through
            // delayTime.
            settingsService.AddSetting(new Setting(SettingType.DelayValue, "Delay time for all mock functions in milliseconds", 3000, DataType.Int, SettingsService.ValidateInt, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.Company, "The Answer to life", "42", DataType.String, p => true, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.ThresholdLimit, "The Universe", 42, DataType.Int, ValidateInt, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.Days, "And Everything", 42, DataType.Int, ValidatePositiveNumber, false, false, false));
        }

        private bool ValidatePositiveNumber(object value)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "Validating positive number");
            // Invalid input throws rather than returning false, so true means the value passed. A
            // null value throws on ToString.
            if (!int.TryParse(value.ToString(), out int num))
            {
                throw new ArgumentException("\"Everything\" needs to be an integer value.");
            }
            else if (num < 0)
            {
                // Only negatives are rejected here, so zero passes.
                throw new ArgumentException("\"Everything\" has to be a positive number.");
            }
            return true;
        }

        private bool ValidateInt(object value)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "Validating int");
            if (!int.TryParse(value.ToString(), out _))
            {
                throw new ArgumentException("\"Universe\" needs to be an integer value.");
            }
            return true;
        }

        /// <summary> Method <c>IsPairedAsync</c> returns true since EFT Plugin do not rely on pairing
        /// some device
        /// </summary> 
        public async Task<bool> IsPairedAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "IsPaired()");
            return await Task.Run(() =>
            {
                return true;
            });
        }
        
        /// <summary> Method <c>GetLineItemsService</c> returns an ILineItemsService instance
        /// </summary>
        public ILineItemsService GetLineItemsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "Get Line Item Service");
            return new LineItemService(PluginLogger);
        }

        /// <summary> Method <c>GetPrinterService</c> returns an PrinterService instance
        /// </summary>
        public IPrinterService GetPrinterService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPrinterService()");
            // The cast holds because CreateSettings always assigns a SettingsService.
            return new Printer((SettingsService)settingsService, PluginLogger);
        }

        /// <summary> 
        /// Method <c>GetPropertiesAsync</c> returns properties of external device
        /// </summary>
        public async Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPropertiesAsync()");
            return await Task.Run(() => {
                return new Dictionary<EAMProperties, string>{
                    {EAMProperties.Currency, "USD" },
                    {EAMProperties.BatchNumber, "55"}
                };
            });
        }

        /// <summary> 
        /// Method <c>GetPluginFeaturesAsync</c> returns the plugin features.
        /// </summary>
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        // Method <c>SetPropertyAsync</c> ignores the given property
        public Task SetPropertyAsync(EAMProperties property, string value)
        {
            // The property and value are ignored, so GetPropertiesAsync keeps returning the same
            // fixed values.
            return Task.CompletedTask;
        }

        /// <summary>
        ///  Method <c> UpdateAsync</c> accepts the external configuration without applying it
        /// </summary>
        /// <param name="config">external configuration containing the host and port.</param>
        public Task UpdateAsync(Configuration config)
        {
            // The configuration is not stored or applied.
            return Task.Run(() => { return true; });
        }

        /// <summary>
        ///  Method <c> PairDeviceAsync</c> runs pair logic for pairing by pairingcode
        /// </summary>
        /// <param name="pairingCode">pairing code from external source</param>
        public Task<bool> PairDeviceAsync(string pairingCode)
        {
            // Any pairing code, including null or empty, is reported as a successful pairing.
            return Task.Run(() => { return true; });
        }

        /// <summary>
        ///  Method <c>CaptureCustomerDataAsync</c> Request customer data
        /// </summary>
        public Task<CustomerData> CaptureCustomerDataAsync()
        {
            // Always returns the same demo customer, with no prompt and no delay.
            return Task.Run(() => { return new CustomerData { Email = "test.customer@mail.example", Phone = "58-#####-45" }; });
        }
    }
}
