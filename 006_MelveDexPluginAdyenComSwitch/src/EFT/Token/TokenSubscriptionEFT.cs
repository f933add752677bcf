/*
 * Runs the tokenization flow: it reads a card on the terminal and returns a TransactionResponse
 * carrying the card's payment token. GetTokenForSubscriptionAsync validates settings and the
 * request, builds a card acquisition request, and sends it through the DAL. It then parses the
 * reply and passes the result, together with the original request, to response validation,
 * reporting progress through an optional callback. Exceptions other than EngineException leave the
 * method as EFTException.
 */
using System;
using System.Threading.Tasks;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Token
{
    public class TokenSubscriptionEFT : ITokenSubscription
    {
        /// <summary>
        /// This is null when no callback was supplied; every call uses ?.Invoke, so progress
        /// reporting stays optional.
        /// </summary>
        private readonly EFTProgressUpdate progressUpdate;
        private readonly IDAL _dal;
        private readonly ISettingsService _settingsService;
        private readonly ISettingValidationService _settingValidationService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ITokenRequestService _tokenRequestService;
        private readonly ITokenResponseService _tokenResponseService;
        private readonly IValidationService _validationService;


        /// <summary>
        /// The public constructor wires concrete request, response and validation services from the
        /// given logger and settings. The internal constructor accepts any implementations of those
        /// services.
        /// </summary>
        public TokenSubscriptionEFT(EFTProgressUpdate eftProgressUpdate, IPluginLogger pluginLogger, IDAL dal, ISettingsService settingsService, ISettingValidationService settingValidationService) : this(eftProgressUpdate, pluginLogger, dal, settingsService, settingValidationService,
            new TokenRequestService(new BaseRequestService(settingsService, pluginLogger), settingsService),
            new TokenResponseService(pluginLogger, new EnumParsingService(pluginLogger)),
            new ValidationService(pluginLogger, settingsService))
        {

        }

        internal TokenSubscriptionEFT(EFTProgressUpdate eftProgressUpdate,
            IPluginLogger pluginLogger,
            IDAL dal,
            ISettingsService settingsService,
            ISettingValidationService settingValidationService,
            ITokenRequestService tokenRequestService,
            ITokenResponseService tokenResponseService,
            IValidationService validationService)
        {
            _dal = dal;
            _settingsService = settingsService;
            _settingValidationService = settingValidationService;
            _pluginLogger = pluginLogger;
            // Combining with += onto a null field stores the given delegate, or leaves the field
            // null if none was passed.
            progressUpdate += eftProgressUpdate;
            _tokenRequestService = tokenRequestService;
            _tokenResponseService = tokenResponseService;
            _validationService = validationService;
        }

        public async Task<TransactionResponse> GetTokenForSubscriptionAsync(BaseRequest baseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetTokenForSubscriptionAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, baseRequest.ToString());
            // The order matters: settings and request are checked before the request is built, and
            // the response check receives the original request as well.
            try
            {
                progressUpdate?.Invoke("Validating data");
                _settingValidationService.ValidateSettings(_settingsService);
                _validationService.ValidateRequestData(baseRequest);

                var saleToPoiRequest = _tokenRequestService.ConstructCardAcquisitionRequest(baseRequest);
                var saleToPoiResponse = await _dal.ProcessTransactionAsync(saleToPoiRequest);
                progressUpdate?.Invoke("Receive acquisition response");
                TransactionResponse response = _tokenResponseService.ConstructCardAcquisitionResponse(saleToPoiResponse);
                response = _validationService.ValidateResponseData(response, baseRequest);
                _pluginLogger.Log(LoggingLevel.INFO, response.ToString());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (ArgumentException ae)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ArgumentException: " + ae?.ToString());
                throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, ae.ToString(), ae);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in GetTokenForSubscriptionAsync ({e?.ToString()})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get token for subscription", e);
            }
        }
    }
}
