/*
 * Runs gift card transactions by chaining a request handler, the data access layer and a response
 * handler. Each request-based operation logs its entry and builds fresh receipt-parsing, request
 * and response helpers from the shared settings service and logger. Every operation except
 * initialization then reads card data through the EFT service before building the host request.
 * The DAL result is mapped into a GiftCardResponse tagged with a transaction type. The trailing
 * region adapts simpler signatures onto the request-based methods.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Threading.Tasks;
using static MelveDex.Plugin.Moneris.Standard.Utils;

namespace MelveDex.Plugin.Moneris.Standard
{
    public class GiftCardService : IGiftCardService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IDal _dal;
        /// <summary>
        /// Used only to read card data in the request-based operations other than InitializeAsync.
        /// </summary>
        private readonly EFTService _eftService;
        /// <summary>
        /// Internal, so only code in this assembly can construct the service; the dependencies are
        /// stored without null checks.
        /// </summary>
        internal GiftCardService(IDal dal, EFTService eftService, ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _eftService = eftService;
            _dal = dal;
        }
       
        public async Task<GiftCardResponse> InitializeAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GiftCardInit()");
            // The helpers are created per call rather than held in fields, so each transaction
            // gets its own instances.
            IReceiptParsingService receiptParsingService = new ReceiptParsingService(_settingsService, _pluginLogger);
            IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
            IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
            // Initialization reads no card; the request is built without giftCardRequest, which is
            // only passed on to the response mapping.
            var EncErnexIniGift = requestHandler.CreateInitGiftCardRequest();
            var result = await _dal.ProcessInitGiftCardRequestAsync(EncErnexIniGift);
            // Only initialization logs the raw result before it is mapped.
            receiptParsingService.LogReceiptData(result);
            var giftCardResponse = responseHandler.GiftCardReceiptToGiftCardResponse(result, giftCardRequest, GiftCardTransactionType.Init, receiptParsingService);
            return giftCardResponse;
        }
        public async Task<GiftCardResponse> ActivateAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GiftCardActivate()");
            IReceiptParsingService receiptParsingService = new ReceiptParsingService(_settingsService, _pluginLogger);
            IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
            IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
            // Card data must be read before the request is built, because the request carries it;
            // this call's handler pair is passed in so the read uses the same helpers.
            var magData = await _eftService.GetCardData(requestHandler, responseHandler);
            var ernexGiftCardReq = requestHandler.CreateActivateGiftCardRequest(giftCardRequest, magData);
            var result = await _dal.ProcessActivateGiftCardRequestAsync(ernexGiftCardReq);
            var giftCardResponse = responseHandler.GiftCardReceiptToGiftCardResponse(result, giftCardRequest, GiftCardTransactionType.Activate, receiptParsingService);
            return giftCardResponse;
        }
        public async Task<GiftCardResponse> AddValueAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GiftCardAddValue()");
            IReceiptParsingService receiptParsingService = new ReceiptParsingService(_settingsService, _pluginLogger);
            IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
            IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
            var magData = await _eftService.GetCardData(requestHandler, responseHandler);
            var ernexGiftCardReq = requestHandler.CreateActivateGiftCardRequest(giftCardRequest, magData);
            var result = await _dal.ProcessActivateGiftCardRequestAsync(ernexGiftCardReq);
            // The request builder and DAL call are the same as in ActivateAsync; the Deposit type
            // passed here is the only difference.
            var giftCardResponse = responseHandler.GiftCardReceiptToGiftCardResponse(result, giftCardRequest, GiftCardTransactionType.Deposit, receiptParsingService);
            return giftCardResponse;
        }
        public async Task<GiftCardResponse> BalanceInquiryAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GiftCardBalanceInquiry()");
            IReceiptParsingService receiptParsingService = new ReceiptParsingService(_settingsService, _pluginLogger);
            IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
            IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
            var magData = await _eftService.GetCardData(requestHandler, responseHandler);
            // Balance inquiry has its own request builder and DAL call but follows the same
            // read-build-send-map order.
            var ernexGiftCardReq = requestHandler.CreateBalanceInquiryGiftCardRequest(giftCardRequest, magData);
            var result = await _dal.ProcessBalanceInquiryGiftCardRequestAsync(ernexGiftCardReq);
            var giftCardResponse = responseHandler.GiftCardReceiptToGiftCardResponse(result, giftCardRequest, GiftCardTransactionType.Inquiry, receiptParsingService);
            return giftCardResponse;
        }
        public async Task<GiftCardResponse> DeactivateAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GiftCardDeactivate()");
            IReceiptParsingService receiptParsingService = new ReceiptParsingService(_settingsService, _pluginLogger);
            IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
            IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
            var magData = await _eftService.GetCardData(requestHandler, responseHandler);
            var ernexGiftCardReq = requestHandler.CreateDeactivateGiftCardRequest(giftCardRequest, magData);
            var result = await _dal.ProcessDeactivateGiftCardRequestAsync(ernexGiftCardReq);
            var giftCardResponse = responseHandler.GiftCardReceiptToGiftCardResponse(result, giftCardRequest, GiftCardTransactionType.Deactivate, receiptParsingService);
            return giftCardResponse;
        }
        #region Missing contracts

        public async Task<GiftCardResponse> BalanceInquiryAsync()
        {
            return new GiftCardResponse();
        }

        /// <summary>
        /// Wraps the amount as TotalAmount in a new request and leaves every other field at its
        /// default. For example, ActivateAsync(25m) behaves like the request overload with a total
        /// of 25.
        /// </summary>
        public Task<GiftCardResponse> ActivateAsync(decimal Amount)
        {
            return ActivateAsync(new GiftCardRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = Amount } });
        }

        /// <summary>
        /// Same wrapping as the Activate overload, so AddValueAsync(10m) sends a request with a
        /// total of 10.
        /// </summary>
        public Task<GiftCardResponse> AddValueAsync(decimal Amount)
        {
            return AddValueAsync(new GiftCardRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = Amount } });
        }

        /// <summary>
        /// Sends an empty request, so the swiped card data is all that goes into the deactivation
        /// beyond defaults.
        /// </summary>
        public Task<GiftCardResponse> DeactivateAsync()
        {
            return DeactivateAsync(new GiftCardRequest());
        }

        // The gift card host has no close-card transaction.
        public Task<GiftCardResponse> CloseCardAsync()
        {
            // The method is not async, so the exception is thrown when it is called rather than
            // stored in a returned task.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Close card is not supported");
        }

        /// <summary>
        /// The request is ignored, so this overload throws the same not-supported exception.
        /// </summary>
        public Task<GiftCardResponse> CloseCardAsync(GiftCardRequest giftCardRequest)
        {
            return CloseCardAsync();
        }
        #endregion
    }
}
