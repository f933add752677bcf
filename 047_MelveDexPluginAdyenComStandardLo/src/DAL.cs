/*
 * Connects the plugin to an Adyen payment terminal over the local network: it builds an Adyen
 * client from stored settings and sends terminal or checkout payment requests through it.
 * InitializeConnection creates the client and two services. Each ProcessTransactionAsync overload
 * calls it lazily while its service is still null, so callers may skip explicit initialization.
 * Terminal API requests are encrypted with a key identifier and passphrase that are read from
 * settings on every call. Failures in the transaction methods go through the inherited
 * ProcessException, and its result is thrown. The three pre-authorisation operations always log
 * and throw NotSupported.
 */
using Adyen;
using Adyen.ApiSerialization;
using Adyen.Model.Checkout;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using Adyen.Security;
using Adyen.Service;
using Adyen.Service.Checkout;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using System;
using System.Threading.Tasks;
using CancelOrRefundRequest = Adyen.Model.Payment.CancelOrRefundRequest;
using ModificationResult = Adyen.Model.Payment.ModificationResult;
using PaymentRequest = Adyen.Model.Checkout.PaymentRequest;
using PaymentResponse = Adyen.Model.Checkout.PaymentResponse;

namespace MelveDex.Plugin.AdyenCom.Standard.Local
{
    internal class DAL : DalSwitch, IDAL
    {
        /// <summary>
        /// Both services stay null until InitializeConnection succeeds, and the transaction methods
        /// test them to decide whether to initialize first.
        /// </summary>
        private ITerminalApiLocalService _terminalApiLocalService;
        private IPaymentsService _localPaymentsService;

        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;

        public DAL(IPluginLogger pluginLogger, ISettingsService settingsService) :base (pluginLogger, settingsService)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
        }

        #region Properties

        /// <summary>
        /// Built anew on each read, so a changed key identifier or passphrase in settings applies
        /// to the next request without reinitializing.
        /// </summary>
        private EncryptionCredentialDetails EncryptionCredentialDetails
        {
            get
            {
                return new EncryptionCredentialDetails()
                {
                    AdyenCryptoVersion = 1,
                    KeyIdentifier = _settingsService.GetValueString(SettingType.KeyIdentifier),
                    Password = _settingsService.GetValueString(SettingType.Password),
                    KeyVersion = 1
                };
            }
        }

        #endregion

        #region Methods
        public override void InitializeConnection()
        {
            try
            {                                
                var clientConfig = new Config
                {
                    Environment = Adyen.Model.Environment.Test,
                    LocalTerminalApiEndpoint = "https://" + _settingsService.GetValueString(SettingType.IPAddress) + ":" + _settingsService.GetValueInt(SettingType.MainPort) + "/nexo/",
                    Timeout = _settingsService.GetValueInt(SettingType.TimeoutValue) * 1000
                };

                // Check if production is active
                if (_settingsService.GetValueString(SettingType.Environment).ToLower().Contains("live"))
                {
                    // Any environment text containing "live" in any letter case, such as "Live",
                    // switches to the live environment; every other value stays on Test.
                    clientConfig.Environment = Adyen.Model.Environment.Live;
                    clientConfig.LiveEndpointUrlPrefix = "";
                }

                // Client is inherited from DalSwitch; each call replaces it with a new instance,
                // and the log handler below is attached to that new instance.
                Client = new Adyen.Client(clientConfig);

                // Register to log listeners
                Client.LogCallback += OnLogReceived;
                
                // The terminal service gets separate serializer and encryptor objects for plain
                // and secured messages, which RequestEncryptedAsync uses together with the
                // credentials property above.
                _terminalApiLocalService = new TerminalApiLocalService(Client, new SaleToPoiMessageSerializer(), new SaleToPoiMessageSecuredEncryptor(), new SaleToPoiMessageSecuredSerializer());
                _localPaymentsService = new PaymentsService(Client);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to initialize connection: e: " + e);
                // Rethrown after logging so that callers, including the lazy initialization in the
                // transaction methods, see the original failure.
                throw;
            }
        }

        public override async Task<SaleToPOIResponse> ProcessTransactionAsync(SaleToPOIRequest requestData)
        {
            try
            {
                if (_terminalApiLocalService == null)
                    InitializeConnection();

                // Only reached if InitializeConnection returned without setting the service; the
                // EAException thrown here is itself caught below and passed through
                // ProcessException.
                if (_terminalApiLocalService == null)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "TerminalApiLocalService is not initialized");
                    throw new EAException(EAException.EAErrorCode.SessionInProgress, "TerminalApiLocalService is not initialized");
                }
                return await _terminalApiLocalService.RequestEncryptedAsync(requestData, EncryptionCredentialDetails);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        public override async Task<PaymentResponse> ProcessTransactionAsync(PaymentRequest requestData)
        {

            try
            {
                if (_localPaymentsService == null)
                    InitializeConnection();

                if (_localPaymentsService == null)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "LocalPaymentsService is not initialized");
                    throw new EAException(EAException.EAErrorCode.SessionInProgress, "LocalPaymentsService is not initialized");
                }
                // The checkout call is not awaited; its result becomes the completed task of this
                // async method.
                return _localPaymentsService.Payments(requestData);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        /// <summary>
        /// Capture, update and cancel of a pre-authorisation are rejected on the local connection:
        /// each logs an error and throws EFTException NotSupported without contacting the terminal.
        /// </summary>
        public override Task<PaymentCaptureResponse> ProcessFinalizePreAuthAsync(PaymentCaptureRequest paymentCaptureRequest, string originalId)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "PreAuth not supported in local connection");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "PreAuth not supported in local connection");
        }

        public override Task<PaymentAmountUpdateResponse> ProcessUpdatePreAuthAsync(PaymentAmountUpdateRequest paymentAmountUpdateRequest, string originalId)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Update PreAuth not supported in local connection");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Update PreAuth not supported in local connection");
        }

        public override Task<ModificationResult> ProcessCancelPreAuthAsync(CancelOrRefundRequest cancelPreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Cancel PreAuth not supported in local connection");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Cancel PreAuth not supported in local connection");
        }
        #endregion
    }
}
