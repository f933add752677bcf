/*
 * Connects the host's payment interfaces to Moneris through a shared EFTService. Most operations
 * follow the same steps: log a trace line, check the request, build a new RequestHandler and
 * ResponseHandler, call the matching EFTService method, and check the response. Errors are handled
 * the same way too: an EngineException is rethrown unchanged, and any other exception is wrapped
 * in an EFTException with the Unknown code. Gift-card purchase, refund and void run synchronously
 * and save the transaction details in instance fields. VerifyAsync later reads those fields, so a
 * gift-card verification only works on the same instance, after the operation it completes.
 * Progress messages raised by the data access layer are passed on through the ProgressUpdate
 * event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Moneris.Standard
{
    internal class EFT : IEFT, IPayFeatureFlag, IPED, IPreAuth, ICardData, IReport, IGiftCard, IVerification
    {
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IDataValidationService _validationService;
        private readonly IDal _dal;

        /// <summary>
        /// These six fields are written only by the gift-card branches of PurchaseAsync,
        /// RefundAsync and VoidAsync, and read only by VerifyAsync. Each new gift-card operation
        /// overwrites the values of the one before it, so only the most recent operation can be
        /// verified.
        /// </summary>
        private decimal _totalAmount;
        private string _transactionId;
        private TransactionType _transactionType;
        private string _eftTransactionId;
        private CurrencyCode _currencyCode;
        private string _referenceNumber;

        /// <summary>
        /// Each capability flag returns a fixed value. The instance itself is passed to the request
        /// and response validators, so they can see these answers through the interfaces.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => true;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => true;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => true;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoidAny => true;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// The recovery vault service is not kept here; only the EFTService receives it.
        /// </summary>
        internal EFT(IDal dal, IDataValidationService validationService, IRecoveryVaultService recoveryVaultService, ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            _dal = dal;
            // Subscribing here means every progress message from the data access layer reaches
            // this instance's ProgressUpdate subscribers, through the filter in
            // PublishProgressUpdate.
            _dal.ProgressUpdateEvent += PublishProgressUpdate;
            _validationService = validationService;
            // One EFTService is created per instance and shared by every operation and by each
            // GiftCardService this instance hands out.
            _eftService = new EFTService(dal, recoveryVaultService);
        }

        /*******************
        Interfaces
        *********************/
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(PurchaseAsync) + "()");

            try
            {
                // The request is checked against this instance's capability flags before any
                // handler is built, so an invalid request never reaches the terminal.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                TransactionResponse response;

                // Gift cards take a synchronous path. The transaction id and total are taken from
                // the response, not the request, and VerifyAsync uses them later in its Purchase
                // case.
                if (purchaseRequest.TenderType == TenderType.GiftCard)
                {
                    response = _eftService.GiftCardPurchase(purchaseRequest);
                    _transactionId = response.Ids.TransactionId;
                    _totalAmount = response.AmountBreakdown.TotalAmount;
                    _transactionType = TransactionType.Purchase;
                    _currencyCode = purchaseRequest.AmountBreakdown.CurrencyCode;
                }
                else
                {
                    // Card tenders go to the terminal asynchronously with the transaction type
                    // text "purchase". This branch leaves the gift-card fields unchanged.
                    response = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler, "purchase");
                }

                // Both branches are checked as a Purchase, so a gift-card response must pass the
                // same checks as a card response.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(PurchaseAsync) + " exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(PurchaseAsync) + " exception: " + e.Message);
                // Any other failure is wrapped with the Unknown code, and the original exception
                // is kept as the inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(RefundAsync) + "()");

            try
            {
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                TransactionResponse response;

                // Unlike the purchase path, the saved refund details come from the request. The
                // original EFT transaction id and the original AdditionalId, stored as the
                // reference number, are both needed later by the Refund case in VerifyAsync.
                if (refundRequest.TenderType == TenderType.GiftCard)
                {
                    response = _eftService.GiftCardRefund(refundRequest);
                    _transactionId = refundRequest.TransactionId;
                    _totalAmount = refundRequest.AmountBreakdown.TotalAmount;
                    _transactionType = TransactionType.Refund;
                    _eftTransactionId = refundRequest.OriginalIds.EFTTransactionId;
                    _currencyCode = refundRequest.AmountBreakdown.CurrencyCode;
                    _referenceNumber = refundRequest.OriginalIds.AdditionalId;
                }
                else
                {
                    // This call passes no transaction type text, unlike the purchase, pre-auth and
                    // completion calls.
                    response = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);
                }
                
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(RefundAsync) + " exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(RefundAsync) + " exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(VoidAsync) + "()");

            try
            {
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                TransactionResponse response;

                // The transaction id is the original transaction's id, not a new one. The
                // reference number is not updated, because the Void case in VerifyAsync does not
                // read it.
                if (voidRequest.TenderType == TenderType.GiftCard)
                {
                    response = _eftService.GiftCardVoid(voidRequest);
                    _transactionId = voidRequest.OriginalIds.TransactionId;
                    _totalAmount = voidRequest.AmountBreakdown.TotalAmount;
                    _transactionType = TransactionType.Void;
                    _eftTransactionId = voidRequest.OriginalIds.EFTTransactionId;
                    _currencyCode = voidRequest.AmountBreakdown.CurrencyCode;
                }
                else
                {
                    response = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);
                }

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(VoidAsync) + " exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(VoidAsync) + " exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PreAuth()");
            // The whole request is written to the log at INFO level using its ToString form.
            _pluginLogger.Log(LoggingLevel.INFO, "Pre-Auth Request: " + purchaseRequest.ToString());

            try
            {
                // Pre-auth uses the data validation service instead of RequestValidationService,
                // and it has no gift-card branch.
                _validationService.VerifyRequestData(purchaseRequest);
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                var response = await _eftService.PreAuthAsync(purchaseRequest, requestHandler, responseHandler, "preauth");

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.PreAuth, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(PreAuthAsync) + " exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "PreAuthAsync exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth", e);
            }
        }

        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(FinalizePreAuthAsync) + "()");
            _pluginLogger.Log(LoggingLevel.INFO, "Finalize Request: " + finalizePreAuthRequest.ToString());

            try
            {
                // A finalize with a cashback amount of exactly zero skips request validation
                // completely; any non-zero amount, including a negative one, triggers it.
                if (finalizePreAuthRequest.AmountBreakdown.CashbackAmount != decimal.Zero)
                {
                    // If cashback, the amount is not the same as the pre-auth so requires the additional info
                    _validationService.VerifyRequestData(finalizePreAuthRequest);
                }

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                // The completion is sent with the transaction type text "completion".
                var response = await _eftService.FinalizePreAuthAsync(finalizePreAuthRequest, requestHandler, responseHandler, "completion");

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "FinalizePreAuth exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "FinalizePreAuth exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not finalize the pre-auth", e);
            }
        }

        public Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(UpdatePreAuthAsync) + "()");
            // This method is not async, so the exception is thrown at the moment of the call
            // rather than placed inside a returned Task.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"{nameof(UpdatePreAuthAsync)} is not supported by Moneris");
        }

        public Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(CancelPreAuthAsync) + "()");
            // As with UpdatePreAuthAsync, the NotSupported exception is thrown synchronously to
            // the caller.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"{nameof(CancelPreAuthAsync)} is not supported by Moneris");
        }

        public async Task<Dictionary<string, string>> GetCardData()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(GetCardData) + "()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // The dictionary is returned as EFTService produces it, with no response
                // validation step.
                return await _eftService.GetCardDataAsync(requestHandler, responseHandler);
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(GetCardData) + " exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetCardData exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get card data", e);
            }
        }

        public async Task<CardReadDetails> GetCardDetails(Notification notification)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(GetCardDetails) + "()");
            // The notification is only logged and plays no part in the card read.
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Notification: {notification}");

            IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
            IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

            // There is no try/catch here, so any exception from the card read reaches the caller
            // unwrapped, unlike GetCardData.
            var data = await _eftService.GetCardDataAsync(requestHandler, responseHandler);

            // The same key-value data that GetCardData returns, wrapped in a CardReadDetails.
            return new CardReadDetails()
            {
                KeyValuePairs = data
            };
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(GetLastTransactionAsync) + "()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                // The expected transaction type comes from the response itself, so the check
                // adjusts to whatever kind of transaction was last.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(GetLastTransactionAsync) + " exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"{nameof(GetLastTransactionAsync)} exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(GetLastRawTransactionDataAsync) + "()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                // This is checked as Unknown rather than by the response's own type, then returned
                // as text through the response's ToString.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Unknown, this, _pluginLogger.GetLogHandle());

                return response.ToString();
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(GetLastRawTransactionDataAsync) + " exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"{nameof(GetLastRawTransactionDataAsync)} exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetXReportAsync()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // Report results are returned without any validation step; the X and Z reports
                // differ only in the EFTService method they call.
                return await _eftService.XReportAsync(requestHandler, responseHandler);
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(XReportAsync) + " exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "XReportAsync exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", e);
            }
        }

        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetZReportAsync()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                return await _eftService.ZReportAsync(requestHandler, responseHandler);
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, nameof(ZReportAsync) + " exception: " + ex.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ZReportAsync exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }

        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, nameof(VerifyAsync) + "()");
            // If the list has no CardData entry, or the saved transaction type is not Purchase,
            // Refund or Void, this empty response is returned unchanged. An instance with no prior
            // gift-card operation still holds the enum's default type.
            TransactionResponse response = new TransactionResponse();

            try
            {
                IReceiptParsingService receiptParsingService = new ReceiptParsingService(_settingsService, _pluginLogger);
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // Each CardData entry triggers its own verification call. With several such
                // entries, only the last response is returned.
                foreach (var verification in verifications)
                {
                    // Entries of other verification types are skipped without any error.
                    if (verification.VerificationType == VerificationType.CardData)
                    {
                        switch (_transactionType)
                        {
                            case TransactionType.Purchase:
                                // Each case checks the saved fields before sending them, so fields
                                // missing because no matching gift-card operation ran are caught
                                // here.
                                _validationService.VerifyGiftCardPurchase(_transactionId, _totalAmount);
                                // The verification value is converted to text with ToString and
                                // sent together with the saved amount and currency.
                                response = await _eftService.VerifyGiftCardPurchaseAsync(_transactionId, _totalAmount, verification.Value.ToString(),
                                    receiptParsingService, requestHandler, responseHandler, _currencyCode);
                                break;
                            case TransactionType.Refund:
                                _validationService.VerifyGiftCardRefund(_transactionId, _referenceNumber, _totalAmount);
                                response = await _eftService.VerifyGiftCardRefundAsync(_transactionId, _referenceNumber, _totalAmount, verification.Value.ToString(),
                                    receiptParsingService, requestHandler, responseHandler, _currencyCode);
                                break;
                            case TransactionType.Void:
                                // The void check looks only at the two ids, yet the saved total is
                                // still passed to the service call.
                                _validationService.VerifyGiftCardVoid(_transactionId, _eftTransactionId);
                                response = await _eftService.VerifyGiftCardVoidAsync(_transactionId, _eftTransactionId, _totalAmount, verification.Value.ToString(),
                                    receiptParsingService, requestHandler, responseHandler, _currencyCode);
                                break;
                        }
                    }
                }

                return response;
            }
            catch (EngineException)
            {
                // An EngineException is rethrown here without being logged, unlike the other
                // methods.
                throw;
            }
            catch (Exception e)
            {
                // The full exception, including its stack, is logged here because the wrapper
                // created below does not keep it as an inner exception.
                _pluginLogger.Log(LoggingLevel.ERROR, "Verification Error: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification");
            }
        }

        public IGiftCardService GetGiftCardService()
        {
            // A new service is made on each call. Every one of them shares this instance's data
            // access layer and EFTService.
            return new GiftCardService(_dal, _eftService, _settingsService, _pluginLogger);
        }

        private void PublishProgressUpdate(string message)
        {
            // Null or empty messages are dropped, and the null-conditional call lets the event
            // fire safely when there are no subscribers.
            if (!string.IsNullOrEmpty(message))
            {
                ProgressUpdate?.Invoke(message);
            }
        }
    }
}
