/*
 * Sends cloud payment traffic to Adyen: Terminal API requests, Checkout payments, and capture,
 * amount update and cancel for pre-authorisations. All calls go through the inherited Client and
 * four service objects that UpdateClientConfig builds from the current settings, and these fields
 * stay null until it has run once. The two ProcessTransactionAsync overloads rebuild only when the
 * validation service reports changed settings, while the three pre-auth methods rebuild on every
 * call. Every failure is passed to the base class's ProcessException, and whatever that returns is
 * thrown.
 */
using System;
using System.Threading.Tasks;
using Adyen;
using Adyen.ApiSerialization;
using Adyen.Model;
using Adyen.Model.Checkout;
using Adyen.Model.Payment;
using Adyen.Model.TerminalApi.Message;
using Adyen.Security;
using Adyen.Service;
using Adyen.Service.Checkout;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;
using Environment = Adyen.Model.Environment;

namespace MelveDex.Plugin.AdyenCom.Standard.Cloud
{
    internal class DAL : DalSwitch, IDAL
    {
        /// <summary>
        /// These service fields are replaced together each time UpdateClientConfig runs, so they
        /// always share the same Client.
        /// </summary>
        private ITerminalApiSyncService _cloudApi;
        private IPaymentsService _cloudCheckoutPaymentsService;
        private IPaymentService _cloudPaymentService;
        private readonly IPluginLogger _pluginLogger;
        private readonly Domain.ISettingsService _settingsService;
        private readonly ISettingValidationService _settingValidationService;
        private ModificationsService _modificationsService;

        public DAL(IPluginLogger pluginLogger, Domain.ISettingsService settingsService, ISettingValidationService settingValidationService)
            : base(pluginLogger, settingsService)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _settingValidationService = settingValidationService;
        }

        /// <summary>
        /// Builds the client once from settings. Errors are logged with the full exception and
        /// rethrown, so the caller decides how to report them.
        /// </summary>
        public override void InitializeConnection()
        {
            try
            {
                UpdateClientConfig();
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "Unable to initialize connection: e: " + e);
                throw;
            }
        }

        public override async Task<Adyen.Model.TerminalApi.SaleToPOIResponse> ProcessTransactionAsync(SaleToPOIRequest requestData)
        {
            try
            {
                // Before any client exists, Client?.Config is null, which SettingsChanged treats
                // as changed, so the first request also builds the client.
                if (_settingValidationService.SettingsChanged(_settingsService, Client?.Config))
                {
                    UpdateClientConfig();
                }
                return await _cloudApi.RequestAsync(requestData);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        public override async Task<PaymentResponse> ProcessTransactionAsync(Adyen.Model.Checkout.PaymentRequest requestData)
        {
            try
            {
                // The checkout request and its response are both written to the log as JSON at
                // INFO level.
                _pluginLogger.Log(
                    Domain.LoggingLevel.INFO,
                    $"Payment request: {requestData.ToJson()}");
                
                if (_settingValidationService.SettingsChanged(_settingsService, Client?.Config))
                {
                    UpdateClientConfig();
                }
                var response =  _cloudCheckoutPaymentsService.Payments(requestData);
                _pluginLogger.Log(
                    Domain.LoggingLevel.INFO,
                    $"Payment response: {response.ToJson()}");
                return response;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        public override async Task<PaymentCaptureResponse> ProcessFinalizePreAuthAsync(PaymentCaptureRequest paymentCaptureRequest, string originalId)
        {
            try
            {
                // Rebuilding unconditionally means captures always use the latest endpoint, key
                // and timeout, including settings that SettingsChanged does not compare.
                UpdateClientConfig();
                return await _modificationsService
                    .CaptureAuthorisedPaymentAsync(originalId, paymentCaptureRequest);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        public override async Task<PaymentAmountUpdateResponse> ProcessUpdatePreAuthAsync(
            PaymentAmountUpdateRequest paymentAmountUpdateRequest,
            string originalId)
        {
            try
            {
                UpdateClientConfig();
                return await _modificationsService
                    .UpdateAuthorisedAmountAsync(originalId, paymentAmountUpdateRequest);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        public override async Task<ModificationResult> ProcessCancelPreAuthAsync(CancelOrRefundRequest cancelPreAuthRequest)
        {
            try
            {
                UpdateClientConfig();
                return await _cloudPaymentService.CancelOrRefundAsync(cancelPreAuthRequest);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        /// <summary>
        /// Reads every connection setting afresh and replaces the whole client, so any previously
        /// built services are dropped.
        /// </summary>
        private void UpdateClientConfig()
        {
            var cloudEndpoint = _settingsService.GetValueString(SettingType.Endpoint);
            var cloudApiKey = _settingsService.GetValueString(SettingType.ApiKey);
            var cloudModificationsEndpoint =
                _settingsService.GetValueString(SettingType.HttpEndpoint);
            var environmentPrefix = _settingsService.GetValueString(SettingType.URLPrefix);            
            var environment = _settingsService.GetValueString(SettingType.Environment);

            // The timeout setting is multiplied by 1000, so a value of 30 becomes 30000 on the
            // Config.
            var cloudConfig = new Config
            {
                CloudApiEndPoint = cloudEndpoint,
                XApiKey = cloudApiKey,
                CheckoutEndpoint = cloudModificationsEndpoint,
                Timeout =
                    _settingsService.GetValueInt(SettingType.TimeoutValue)
                    * 1000
            };
            // Matching is case-insensitive and by substring. "LIVE" lowercases to "live" and
            // selects the live environment with the URL prefix, while any other value selects test
            // and leaves the prefix unset.
            if (environment.ToLower().Contains("live"))
            {
                cloudConfig.Environment = Environment.Live;
                cloudConfig.LiveEndpointUrlPrefix = environmentPrefix;
            }
            else
            {
                cloudConfig.Environment = Environment.Test;
            }
            
            Client = new Client(cloudConfig);
            // The log handler is attached only to the new client; the replaced client is not
            // referenced again here.
            Client.LogCallback += OnLogReceived;
            // The Terminal API service is given a serializer, an encryptor and a secured
            // serializer for SaleToPOI messages.
            _cloudApi = new TerminalApiSyncService(Client, new SaleToPoiMessageSerializer(), new SaleToPoiMessageSecuredEncryptor(), new SaleToPoiMessageSecuredSerializer());
            _cloudCheckoutPaymentsService = new PaymentsService(Client);
            _cloudPaymentService = new PaymentService(Client);
            _modificationsService = new ModificationsService(Client);
        }
    }
}
