/*
 * Turns replies from an Adyen payment terminal (Nexo SaleToPOIResponse messages) and Adyen API
 * results into the point-of-sale TransactionResponse, GiftCardResponse and ReportResponse objects.
 * Each public Construct method checks the runtime type of the payload and hands it to a private
 * Process helper. The helper fills ids, card details, amounts, statuses and receipts, and maps
 * Nexo error conditions through GetAuthStatus, GetResultCode and HandleResponseErrorCondition.
 * Unexpected payloads become EFTException or EAException, and the try-wrapped entry points send
 * every failure through HandleError. The AdditionalResponse and receipt texts are decoded here,
 * either as base64 JSON or as URL-encoded key/value pairs, and receipt lines are laid out at the
 * configured receipt width.
 */
using Adyen.Model;
using Adyen.Model.Enum;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Linq;
using System.Web;
using Adyen.Model.Nexo;
using Newtonsoft.Json.Linq;

namespace MelveDex.Plugin.AdyenCom.Switch.COM
{
    /// <summary>
    /// Holds no per-call state beyond the injected services, so one instance can convert any number
    /// of replies in turn.
    /// </summary>
    class ResponseConstructor
    {
        /// <summary>
        /// Source of the receipt width and gift card entry settings read by the two properties
        /// below.
        /// </summary>
        private readonly ISettingsService settingsService;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Read from settings on every access rather than cached, so a changed width applies to the
        /// next receipt built.
        /// </summary>
        private int receiptWidth { get { return settingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.ReceiptLineWidth); } }
        /// <summary>
        /// Also read on each access; decides whether gift card replies report Swiped or Keyed
        /// entry.
        /// </summary>
        private bool swipeGiftCard { get { return settingsService.GetValueBool(Domain.ExternalAccessoryManagement.SettingType.SwipeGiftCard); } }
        public ResponseConstructor(ISettingsService ss, PluginLogger pluginLogger)
        {
            settingsService = ss;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Builds the POS response for a payment, refund or reversal reply. The runtime type of the
        /// payload picks the path: a reversal or a payment is converted, an event notification is
        /// turned into an exception, and anything else is reported as corrupted data.
        /// </summary>
        public TransactionResponse ConstructTransactionResponse(SaleToPOIResponse adyenResponse, TransactionType type, BaseRequest baseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.ConstructTransactionResponse()");
            try
            {
                // Pattern matching on the runtime payload type; the declared type of
                // MessagePayload does not limit which case is taken.
                switch (adyenResponse.MessagePayload)
                {
                    case ReversalResponse reversalResponse:
                        return ProcessReversalResponse(reversalResponse, type, baseRequest);
                    case EventNotification eventResponse:
                        // The helper only builds the EAException, so it is thrown here and then
                        // caught by the catch below like every other failure.
                        throw ProcessEventNotificationResponse(eventResponse, type);
                    case PaymentResponse paymentResponse:
                        return ProcessTransactionResponse(paymentResponse, type, baseRequest);
                    default:
                        _pluginLogger.Log(LoggingLevel.FATAL, "Received unexpected response from the device, got: " + adyenResponse.MessagePayload.GetType()?.ToString() + " Expected: ReversalResponse, EventNotification or PaymentResponse");
                        throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Could not parse the response from the terminal");
                }
            }
            catch (Exception e)
            {
                // HandleError throws on every path, so the return after it only completes the
                // method's return path and is never reached.
                HandleError(e, adyenResponse);
                return null;
            }
        }

        /// <summary>
        /// Converts an Adyen API PaymentResult for a token payment. It works on the API result
        /// model, not a terminal message, so no Nexo Response or receipts are involved.
        /// </summary>
        public TransactionResponse ConstructTokenTransactionRespone(Adyen.Model.PaymentResult adyenResponse, PurchaseRequest request)
        {
            var posTransactionResponse = new TransactionResponse(request);

            // Only ResultCodeEnum.Error counts as a failed exchange. Refused or cancelled payments
            // still get Success here, and their outcome is carried by AuthorizationStatus.
            posTransactionResponse.ResultCode = adyenResponse.ResultCode == ResultCodeEnum.Error ? ResultCode.Error : ResultCode.Success;
            // ResultCodeEnum mapping: Authorised and Received give Approved, Cancelled gives
            // Cancelled, Refused gives Declined, Pending gives Pending, and any other value, or
            // null, gives None.
            posTransactionResponse.AuthorizationStatus = GetAuthStatus(adyenResponse.ResultCode);
            posTransactionResponse.VerificationMethod = EFTVerificationMethod.None;
            // The PSP reference is the EFT transaction id here, and the auth code is kept as the
            // additional id.
            posTransactionResponse.Ids.EFTTransactionId = adyenResponse.PspReference;
            posTransactionResponse.Ids.AdditionalId = adyenResponse.AuthCode;
            posTransactionResponse.TenderType = TenderType.Token;
            // This assignment overwrites the None set a few lines above, so token payments always
            // report CNP.
            posTransactionResponse.VerificationMethod = EFTVerificationMethod.CNP;

            // A refusal reason is shown when present; otherwise the enum name is used, so an
            // Authorised result with no refusal reason gives the message "Authorised".
            posTransactionResponse.EftMessage = !string.IsNullOrEmpty(adyenResponse.RefusalReason) ? adyenResponse.RefusalReason : adyenResponse.ResultCode.ToString();

            // The type is fixed to Purchase whatever the request was.
            posTransactionResponse.TransactionType = TransactionType.Purchase;

            return posTransactionResponse;
        }

        /// <summary>
        /// Handles a transaction status lookup. The repeated message inside it is the terminal's
        /// earlier reply, and that reply is converted as if it had just arrived.
        /// </summary>
        public TransactionResponse ConstructStatusResponse(SaleToPOIResponse adyenResponse)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.ConstructStatusResponse()");
            try
            {
                switch (adyenResponse.MessagePayload)
                {
                    case TransactionStatusResponse transactionStatusResponse:
                        // Throws HostConnection when the lookup itself failed, before the repeated
                        // message is touched.
                        EnsureTransactionStatusResponseSuccess(transactionStatusResponse);
                        // The repeated message's category, not the payload type, decides between
                        // the reversal and payment paths.
                        if (transactionStatusResponse.RepeatedMessageResponse.MessageHeader.MessageCategory == MessageCategoryType.Reversal)
                        {
                            // We have to manualy call the method since the value MessagePayload is only available in Runtime.
                            return ProcessReversalResponse(transactionStatusResponse.RepeatedMessageResponse.RepeatedResponseMessageBody.MessagePayload, TransactionType.Void);
                        }
                        // Any category other than Reversal is treated as a payment and reported as
                        // Purchase.
                        return ProcessTransactionResponse(transactionStatusResponse.RepeatedMessageResponse.RepeatedResponseMessageBody.MessagePayload, TransactionType.Purchase);
                    case EventNotification eventResponse:
                        // The type is unknown here, so the error text reads "Error processing
                        // Unknown".
                        throw ProcessEventNotificationResponse(eventResponse, TransactionType.Unknown);
                    default:
                        _pluginLogger.Log(LoggingLevel.FATAL, "Received unexpected response from the device, got: " + adyenResponse.MessagePayload.GetType()?.ToString() + " Expected: TransactionStatusResponse");
                        throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Could not parse the response from the terminal");
                }
            }
            catch (Exception e)
            {
                // Same rule as in ConstructTransactionResponse: HandleError throws, and the null
                // is never returned.
                HandleError(e, adyenResponse);
                return null;
            }
        }

        /// <summary>
        /// Converts a card acquisition reply into a CreateToken response that carries the masked
        /// card data and payment token. This method has no try block, so its exceptions reach the
        /// caller directly and do not go through HandleError.
        /// </summary>
        public TransactionResponse ConstructCardAcquisitionResponse(SaleToPOIResponse adyenResponse)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.ConstructCardAcquisitionResponse()");

            // Any other payload type, including a payment reply, is reported as corrupted data.
            if (!(adyenResponse.MessagePayload is CardAcquisitionResponse cardResponse))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Received unexpected response from the device, got: " + adyenResponse.MessagePayload.GetType()?.ToString() + " Expected: CardAcquisitionResponse");
                throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Could not parse the response from the terminal");
            }

            // No request is passed in, so the response starts empty and only the fields found
            // below are filled.
            var posTransactionResponse = new TransactionResponse();

            var saleData = cardResponse.SaleData;
            var poiData = cardResponse.POIData;
            var cardData = cardResponse.PaymentInstrumentData?.CardData;
            var response = cardResponse.Response;

            // The sale reference id is preferred as the transaction id. An empty or null reference
            // falls back to the sale transaction id, and with neither the id stays unset.
            if (!string.IsNullOrEmpty(saleData?.SaleReferenceID))
            {
                posTransactionResponse.Ids.TransactionId = saleData.SaleReferenceID;
            }
            else if (saleData?.SaleTransactionID != null)
            {
                posTransactionResponse.Ids.TransactionId = saleData.SaleTransactionID.TransactionID;
            }

            // Only set when the terminal sent a POI transaction id; its time stamp becomes the
            // transaction date text.
            if (poiData?.POITransactionID != null)
            {
                posTransactionResponse.Ids.EFTTransactionId = poiData.POITransactionID.TransactionID;
                posTransactionResponse.Ids.TransactionDateTime = poiData.POITransactionID.TimeStamp.ToString();
            }

            // Card details and the token are filled only when card data is present; the expiry and
            // token stay null when their parents are missing.
            if (cardData != null)
            {
                posTransactionResponse.CardDetails.CardNumber = cardData.MaskedPAN;
                posTransactionResponse.CardDetails.CardExpiryDate = cardData.SensitiveCardData?.ExpiryDate;
                posTransactionResponse.CardDetails.CardIssuer = cardData.PaymentBrand;
                posTransactionResponse.Token = cardData.PaymentToken?.TokenValue;
            }

            // A missing ErrorCondition maps to Approved.
            posTransactionResponse.AuthorizationStatus = GetAuthStatus(response.ErrorCondition);
            // A Failure with Cancel, Aborted or Refusal still gives a Success result code; any
            // other failure gives Error.
            posTransactionResponse.ResultCode = GetResultCode(response.Result, response.ErrorCondition);
            // Adds amounts, currency, card brand and entry method from the AdditionalResponse
            // string; the brand found there replaces the PaymentBrand set above.
            ProcessAdditionalResponse(response, ref posTransactionResponse);

            // Set last, so nothing above can change the reported type.
            posTransactionResponse.TransactionType = TransactionType.CreateToken;
            return posTransactionResponse;
        }

        /// <summary>
        /// Builds a gift card response from a balance inquiry, payment or stored-value reply. The
        /// caller's transaction type is copied into the result, and for stored-value replies it
        /// also decides how much is filled in.
        /// </summary>
        public GiftCardResponse ConstructGiftCardResponse(SaleToPOIResponse adyenResponse, GiftCardTransactionType transactionType)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.ConstructGiftCardResponse()");
            try
            {
                // Declared dynamic; the switch below still matches on the object's runtime type.
                dynamic adyenMessagePayload = adyenResponse.MessagePayload;
                GiftCardResponse posGiftCardResponse;

                switch (adyenMessagePayload)
                {
                    case BalanceInquiryResponse balanceResponse:
                        // A missing account status gives a zero balance, and a missing currency
                        // passes an empty string to the currency lookup.
                        posGiftCardResponse = new GiftCardResponse()
                        {
                            GiftCardMessage = balanceResponse.Response.ErrorCondition?.ToString(),
                            ProcessResult = GetGiftCardResultCode(balanceResponse.Response.Result, balanceResponse.Response.ErrorCondition),
                            ResultCode = GetResultCode(balanceResponse.Response.Result, balanceResponse.Response.ErrorCondition),
                            TenderType = TenderType.GiftCard,
                            VerificationMethod = swipeGiftCard ? GiftCardVerificationMethod.Swiped : GiftCardVerificationMethod.Keyed,
                            AvailableAmount = balanceResponse.PaymentAccountStatus?.CurrentBalance ?? 0.0m,
                            CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(balanceResponse.PaymentAccountStatus?.Currency ?? ""),
                            TransactionType = transactionType
                        };
                        break;
                    // A gift card payment carries ids, amount, receipt and the expiry date;
                    // missing parts become empty strings or zero.
                    case PaymentResponse paymentResponse:
                        // The authorised amount is used as the approved amount, or 0 when the
                        // result or amounts are missing.
                        var amount = paymentResponse.PaymentResult?.AmountsResp?.AuthorizedAmount ?? 0;

                        // The customer receipt is taken from the second receipt entry and is
                        // marked not mandatory.
                        posGiftCardResponse = new GiftCardResponse()
                        {
                            GiftCardMessage = paymentResponse.Response.ErrorCondition?.ToString(),
                            ProcessResult = GetGiftCardResultCode(paymentResponse.Response.Result, paymentResponse.Response.ErrorCondition),
                            ResultCode = GetResultCode(paymentResponse.Response.Result, paymentResponse.Response.ErrorCondition),
                            GiftCardTransactionId = paymentResponse.SaleData?.SaleTransactionID?.TransactionID ?? "",
                            TenderType = TenderType.GiftCard,
                            MaskedCardNumber = paymentResponse.PaymentResult?.PaymentInstrumentData?.StoredValueAccountID?.StoredValueID ?? "",
                            VerificationMethod = swipeGiftCard ? GiftCardVerificationMethod.Swiped : GiftCardVerificationMethod.Keyed,
                            ApprovedAmount = amount,
                            CustomerReceipt = CreateCustomerReceipt(paymentResponse.PaymentReceipt, false),
                            ProcessId = paymentResponse.PaymentResult?.PaymentAcquirerData?.AcquirerTransactionID?.TransactionID ?? "",
                            Cardholder = paymentResponse.PaymentResult?.PaymentInstrumentData?.StoredValueAccountID?.StoredValueProvider ?? "",
                            CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(paymentResponse.PaymentResult?.AmountsResp?.Currency ?? ""),
                            TransactionType = transactionType
                        };

                        // The expiry falls back to an empty string, so a missing value skips the
                        // split below.
                        var expirationDate = paymentResponse.PaymentResult?.PaymentInstrumentData?.StoredValueAccountID?.ExpiryDate ?? "";

                        // Only a four-character value is split, first two characters as month and
                        // last two as year, so "0526" gives month "05" and year "26"; any other
                        // length leaves both fields unset.
                        if (expirationDate?.Length == 4)
                        {
                            posGiftCardResponse.ExpirationMonth = expirationDate.Substring(0, 2);
                            posGiftCardResponse.ExpirationYear = expirationDate.Substring(2, 2);
                        }

                        break;
                    // Stored-value replies share the status mapping used by the other gift card
                    // replies.
                    case StoredValueResponse storedValueResponse:

                        posGiftCardResponse = new GiftCardResponse()
                        {
                            GiftCardMessage = storedValueResponse.Response.ErrorCondition?.ToString(),
                            ProcessResult = GetGiftCardResultCode(storedValueResponse.Response.Result, storedValueResponse.Response.ErrorCondition),
                            ResultCode = GetResultCode(storedValueResponse.Response.Result, storedValueResponse.Response.ErrorCondition),
                            TenderType = TenderType.GiftCard,
                            VerificationMethod = swipeGiftCard ? GiftCardVerificationMethod.Swiped : GiftCardVerificationMethod.Keyed,
                            TransactionType = transactionType
                        };

                        // Only Deposit replies fill in amounts, ids and receipts. Other
                        // stored-value types return just the status fields.
                        if (transactionType == GiftCardTransactionType.Deposit)
                        {
                            // Only the first StoredValueResult entry is read; a null array gives
                            // an amount of 0.
                            var itemAmount = storedValueResponse.StoredValueResult?[0].ItemAmount ?? 0;

                            posGiftCardResponse.GiftCardTransactionId = storedValueResponse.SaleData?.SaleTransactionID?.TransactionID ?? "";
                            posGiftCardResponse.ApprovedAmount = itemAmount;
                            // The balance also comes from the first result entry, or is 0 when the
                            // array is null.
                            posGiftCardResponse.AvailableAmount = storedValueResponse.StoredValueResult?[0].StoredValueAccountStatus.CurrentBalance ?? 0.0m;
                            posGiftCardResponse.CustomerReceipt = CreateCustomerReceipt(storedValueResponse.PaymentReceipt, false);
                            // The process id is set to the same sale transaction id as
                            // GiftCardTransactionId.
                            posGiftCardResponse.ProcessId = storedValueResponse.SaleData?.SaleTransactionID?.TransactionID ?? "";
                            posGiftCardResponse.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(storedValueResponse?.StoredValueResult?[0].Currency ?? string.Empty);
                        }
                        break;

                    default:
                        _pluginLogger.Log(LoggingLevel.ERROR, "Received unexpected response from the device, got: " + adyenResponse.MessagePayload.GetType()?.ToString() + " Expected: BalanceInquiryResponse or PaymentResponse");
                        throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Could not parse the response from the terminal");
                }
                return posGiftCardResponse;
            }
            catch (Exception e)
            {
                // As in the other entry points, HandleError throws and the null is not returned.
                HandleError(e, adyenResponse);
                return null;
            }
        }

        /// <summary>
        /// Only FinalizePreAuth, CancelPreAuth and UpdatePreAuth produce a result. Every other type
        /// returns null without looking at modificationResult.
        /// </summary>
        public TransactionResponse ConstructModificationResponse(Adyen.Model.Modification.ModificationResult modificationResult, TransactionType type, BaseRequest originalRequest)
        {
            // The call is logged for every transaction type, including the ones that return null
            // below.
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.ConstructModificationResponse()");
            if (type.Equals(TransactionType.FinalizePreAuth) || type.Equals(TransactionType.CancelPreAuth) || type.Equals(TransactionType.UpdatePreAuth))
            {
                // Only these three pre-authorisation types reach ProcessModificationResult.
                return ProcessModificationResult(modificationResult, originalRequest, type);
            }
            return null;
        }

        /// <summary>
        /// Builds a report from a totals or reconciliation reply. There is no try block, so
        /// failures reach the caller as the EFTException raised here or in EnsureResponseSuccess.
        /// </summary>
        public ReportResponse ProcessReportResponse(SaleToPOIResponse saleToPoiResponse)
        {
            var constructor = new ReportConstructor();

            if (saleToPoiResponse.MessagePayload is GetTotalsResponse getTotalsResponse)
            {
                // A non-success totals reply throws HostConnection before any report is built.
                EnsureResponseSuccess(getTotalsResponse.Response);

                // The current receipt width is passed so the report lines match printed receipts.
                return constructor.ProcessReport(getTotalsResponse, receiptWidth);
            }

            if (saleToPoiResponse.MessagePayload is ReconciliationResponse reconciliationResponse)
            {
                EnsureResponseSuccess(reconciliationResponse.Response);

                return constructor.ProcessReport(reconciliationResponse, receiptWidth);
            }

            // Reached when the payload is neither a totals nor a reconciliation reply.
            _pluginLogger.Log(LoggingLevel.ERROR, "Received unexpected response from the device, got: " + saleToPoiResponse.MessagePayload.GetType()?.ToString() + " Expected: ReconciliationResponse");
            throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Could not parse the response from the terminal");
        }

        /// <summary>
        /// Tells whether a totals or reconciliation reply failed because the terminal was logged
        /// out. A payload of any other type is checked against a newly constructed Response.
        /// </summary>
        public bool IsLoginRequired(SaleToPOIResponse saleToPoiResponse)
        {
            Response response = new Response();
            if (saleToPoiResponse.MessagePayload is GetTotalsResponse getTotalsResponse)
            {
                response = getTotalsResponse.Response;
            }

            if (saleToPoiResponse.MessagePayload is ReconciliationResponse reconciliationResponse)
            {
                response = reconciliationResponse.Response;
            }

            // A totals or reconciliation reply whose Response is null gives false.
            if (response == null) { return false; }


            // A missing condition is treated as Aborted, so only an explicit LoggedOut gives true;
            // a reply with ErrorCondition Busy, for example, gives false.
            return (response.ErrorCondition ?? ErrorConditionType.Aborted) == ErrorConditionType.LoggedOut;
        }

        /// <summary>
        /// Returns normally only for a LoginResponse whose result is Success. Any other payload, or
        /// a failed login, is logged with the decoded reason and throws HostConnection.
        /// </summary>
        public void CheckIfLoginSuccess(SaleToPOIResponse saleToPoiResponse)
        {
            bool success = false;
            if (saleToPoiResponse.MessagePayload is LoginResponse loginResponse)
            {
                success = loginResponse.Response.Result == ResultType.Success;
            }

            if (success) { return; }

            _pluginLogger.Log(LoggingLevel.ERROR, "Log-in failed. Reason: " + GetAdditionalResponseString(saleToPoiResponse));
            throw new EFTException(EFTException.EFTErrorCode.HostConnection, "Log-in failed.");
        }

        // Methods for processing response
        private TransactionResponse ProcessTransactionResponse(PaymentResponse paymentResponse, TransactionType type, BaseRequest baseRequest = null)
        {
            // Converts a PaymentResponse. Aborted or cancelled failures go to the short cancelled
            // path. Otherwise ids and payment details are filled, and either the success path
            // builds receipts or the error path sets the message and statuses.
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.ProcessTransactionResponse()");
            var paymentResult = paymentResponse.PaymentResult;
            var saleData = paymentResponse.SaleData;
            var poiData = paymentResponse.POIData;
            var response = paymentResponse.Response;

            // With a base request the response is built from it; without one, as in the status
            // lookup path, it starts empty.
            var posTransactionResponse = baseRequest == null ? new TransactionResponse() : new TransactionResponse(baseRequest);
            // Only a Failure result counts as an error at first; a missing PaymentResult can also
            // set this flag below.
            var hasError = response.Result.Equals(ResultType.Failure);

            // Aborted and cancelled payments take a shorter path. That path sets Cancelled and does
            // not build receipts.
            if (hasError && response.ErrorCondition.HasValue && (response?.ErrorCondition == ErrorConditionType.Aborted || response?.ErrorCondition == ErrorConditionType.Cancel))
            {
                // This call is outside the try block, so its exceptions are not wrapped as
                // CorruptedDataReceived here.
                return ProcessCanceledTransactionResponse(paymentResponse);
            }

            // Any exception inside this block is logged and rethrown as a CorruptedDataReceived
            // EFTException with the original as inner exception.
            try
            {
                // On the payment path the sale reference id goes to MerchantOrderId, unlike card
                // acquisition, where it becomes TransactionId.
                if (!string.IsNullOrEmpty(saleData?.SaleReferenceID))
                {
                    posTransactionResponse.Ids.MerchantOrderId = saleData.SaleReferenceID;
                }
                if (saleData?.SaleTransactionID != null)
                {
                    posTransactionResponse.Ids.TransactionId = saleData.SaleTransactionID.TransactionID;
                }

                // POIData and its transaction id are read without a null check, so a reply missing
                // them ends in the catch below as corrupted data.
                posTransactionResponse.Ids.EFTTransactionId = poiData.POITransactionID.TransactionID ?? string.Empty;
                // The date text comes from the sale side's time stamp, or is empty when the sale
                // transaction id is missing.
                posTransactionResponse.Ids.TransactionDateTime = saleData?.SaleTransactionID != null ? saleData.SaleTransactionID.TimeStamp.ToString() : string.Empty;

                // Without a PaymentResult there is nothing to report as approved, so the error
                // path is forced even when the result was Success.
                if (paymentResult == null)
                {
                    _pluginLogger.Log(LoggingLevel.DEBUG, "Payment result is missing. ErrorCondition: " + response.ErrorCondition.ToString());
                    // This message is only logged here; the error path below builds it again for
                    // EftMessage.
                    var msg = HandleResponseErrorCondition(response);
                    _pluginLogger.Log(LoggingLevel.DEBUG, msg);

                    hasError = true;
                }
                else
                {
                    // Unknown means the caller did not know the type, so it is taken from the
                    // payment type the terminal reported.
                    posTransactionResponse.TransactionType = type == TransactionType.Unknown ? GetTransactionType(paymentResult.PaymentType) : type;
                    // Tender type comes from the payment instrument; a missing instrument gives
                    // Unknown.
                    posTransactionResponse.TenderType = GetTenderType(paymentResult.PaymentInstrumentData);

                    // Card fields fall back to empty strings, so callers see no nulls when card
                    // data exists.
                    if (paymentResult.PaymentInstrumentData?.CardData != null)
                    {
                        posTransactionResponse.CardDetails.CardNumber = paymentResult.PaymentInstrumentData.CardData.MaskedPAN ?? string.Empty;
                        posTransactionResponse.CardDetails.CardIssuer = paymentResult.PaymentInstrumentData.CardData.PaymentBrand ?? string.Empty;
                        posTransactionResponse.CardDetails.CardExpiryDate = paymentResult.PaymentInstrumentData.CardData.SensitiveCardData?.ExpiryDate ?? string.Empty;
                        posTransactionResponse.Token = paymentResult.PaymentInstrumentData.CardData.PaymentToken?.TokenValue ?? string.Empty;
                    }

                    // Without an amounts block the breakdown keeps its existing values; inside it,
                    // missing amounts become 0.
                    if (paymentResult.AmountsResp != null)
                    {
                        posTransactionResponse.AmountBreakdown.TotalAmount = paymentResult.AmountsResp.AuthorizedAmount ?? 0;
                        posTransactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(paymentResult.AmountsResp.Currency);
                        posTransactionResponse.AmountBreakdown.TipAmount = paymentResult.AmountsResp.TipAmount ?? 0;
                        posTransactionResponse.AmountBreakdown.CashbackAmount = paymentResult.AmountsResp.CashBackAmount ?? 0;
                    }

                    // The acquirer's approval code is stored as the auth code, or empty when it is
                    // absent.
                    if (paymentResult.PaymentAcquirerData != null)
                    {
                        posTransactionResponse.Ids.AuthCode = paymentResult.PaymentAcquirerData.ApprovalCode ?? string.Empty;
                    }
                }

                // Success path; paymentResult is not null here, because a null result sets
                // hasError above.
                if (!hasError)
                {
                    // A signature counts only when SignaturePoint has at least one entry; a null
                    // chain makes the comparison false.
                    bool isSigned = paymentResult.CapturedSignature?.SignaturePoint?.Length > 0;
                    // A missing online flag is treated as online, which picks the online PIN
                    // variants in GetVerificationMethod.
                    bool onlineFlag = paymentResult.OnlineFlag ?? true;

                    // Verification comes from the card's entry modes, the online flag and the
                    // signature.
                    posTransactionResponse.VerificationMethod = GetVerificationMethod(paymentResult.PaymentInstrumentData, onlineFlag, isSigned);
                    // Result code and status are set before the receipts, so the ReceiptService
                    // checks below receive the approved response.
                    posTransactionResponse.ResultCode = ResultCode.Success;
                    posTransactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
                    // The second receipt entry is the customer copy and the first is the merchant
                    // copy; either one is null when the array is too short.
                    posTransactionResponse.CustomerReceipt = CreateCustomerReceipt(paymentResponse.PaymentReceipt, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(posTransactionResponse));
                    posTransactionResponse.MerchantReceipt = CreateMerchantReceipt(paymentResponse.PaymentReceipt, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(posTransactionResponse));
                }
                else
                {
                    // Error path: the message, status and result code all come from the
                    // ErrorCondition, and no receipts are built.
                    posTransactionResponse.EftMessage = HandleResponseErrorCondition(response);
                    posTransactionResponse.AuthorizationStatus = GetAuthStatus(response.ErrorCondition);
                    posTransactionResponse.ResultCode = GetResultCode(response.Result, response.ErrorCondition);
                }
            }
            catch (Exception e)
            {
                // The exception message is appended directly after the text.
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to construct TransactionResponse from Adyen PaymentResponse" + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Could not parse the response from the terminal", e);
            }

            return posTransactionResponse;
        }

        /// <summary>
        /// Converts a reversal reply, used for voids and for reversals found by status lookup. With
        /// a base request, the ids, type and result code come from the reply; without one, the
        /// response starts empty and only status, additional data and receipts are filled.
        /// </summary>
        private TransactionResponse ProcessReversalResponse(ReversalResponse reversalResponse, TransactionType type, BaseRequest baseRequest = null)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.ProcessReversalResponse()");
            var poiData = reversalResponse.POIData;
            var response = reversalResponse.Response;

            // The initializer runs only when a base request is given, so it is the only path that
            // reads POITransactionID.
            var posTransactionResponse = baseRequest != null ? new TransactionResponse(baseRequest)
            {
                Ids = new TransactionIdentification()
                {
                    EFTTransactionId = poiData.POITransactionID.TransactionID,
                    TransactionDateTime = poiData.POITransactionID.TimeStamp.ToString()
                },
                TransactionType = type,
                ResultCode = GetResultCode(response.Result, response.ErrorCondition),
                AuthorizationStatus = AuthorizationStatus.Approved
            } : new TransactionResponse();

            // This replaces the Approved set in the initializer with the status derived from the
            // error condition.
            posTransactionResponse.AuthorizationStatus = GetAuthStatus(response.ErrorCondition);
            // Adds amounts, currency, brand and entry method from the AdditionalResponse text,
            // where present.
            ProcessAdditionalResponse(response, ref posTransactionResponse);
            // Receipts follow the same index rule as payments: second entry for the customer,
            // first for the merchant.
            posTransactionResponse.CustomerReceipt = CreateCustomerReceipt(reversalResponse.PaymentReceipt, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(posTransactionResponse));
            posTransactionResponse.MerchantReceipt = CreateMerchantReceipt(reversalResponse.PaymentReceipt, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(posTransactionResponse));

            return posTransactionResponse;
        }

        /// <summary>
        /// Turns an Adyen modification result into a TransactionResponse. The amounts, transaction
        /// id and, for void or refund requests, the original EFT id come from the request; the
        /// outcome comes from the result's error code.
        /// </summary>
        private TransactionResponse ProcessModificationResult(Adyen.Model.Modification.ModificationResult modificationResult, BaseRequest originalRequest, TransactionType type)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.ProcessModificationResult()");
            // A null result is reported as corrupted data before the request is read.
            if (modificationResult == null)
            {
                throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Could not parse the response from the terminal");
            }
            // Amounts are taken from the original request, since the modification result does not
            // supply them here.
            var posTransactionResponse = new TransactionResponse
            {
                AmountBreakdown = originalRequest.AmountBreakdown
            };

            // Only void and refund requests carry original ids; for any other request type the EFT
            // id stays unset.
            if (originalRequest is VoidRequest)
            {
                posTransactionResponse.Ids.EFTTransactionId = (originalRequest as VoidRequest).OriginalIds.EFTTransactionId;
            }
            else if (originalRequest is RefundRequest)
            {
                posTransactionResponse.Ids.EFTTransactionId = (originalRequest as RefundRequest).OriginalIds.EFTTransactionId;
            }

            // The POS transaction id of the request is echoed back.
            posTransactionResponse.Ids.TransactionId = originalRequest.TransactionId;
            posTransactionResponse.TransactionType = type;

            // An empty error code counts as success, and the message is the PSP reference with a
            // prefix for the kind of response received: a CaptureReceived response with reference
            // "R1" gives "Capture accepted: R1". Any other response gives the bare reference.
            if (string.IsNullOrEmpty(modificationResult.ErrorCode))
            {
                string prefix = string.Empty;
                if (modificationResult.Response.Equals(ResponseEnum.AdjustAuthorisationReceived))
                {
                    prefix = "Adjustment accepted: ";
                }
                else if (modificationResult.Response.Equals(ResponseEnum.CaptureReceived))
                {
                    prefix = "Capture accepted: ";
                }

                posTransactionResponse.ResultCode = ResultCode.Success;
                posTransactionResponse.EftMessage = prefix + modificationResult.PspReference;
                posTransactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
            }
            else
            {
                // Any error code counts as a decline, and the code itself becomes the message.
                posTransactionResponse.ResultCode = ResultCode.Error;
                posTransactionResponse.EftMessage = modificationResult.ErrorCode;
                posTransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
            }
            return posTransactionResponse;
        }

        /// <summary>
        /// Builds the response for an aborted or cancelled payment with status Cancelled, the error
        /// message and the masked card number only. The sale data, POI data, payment result and
        /// instrument data are read without null checks, so a missing part throws to the entry
        /// point's catch and HandleError.
        /// </summary>
        private TransactionResponse ProcessCanceledTransactionResponse(PaymentResponse paymentResponse)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.ProcessCanceledTransactionResponse()");
            var paymentResult = paymentResponse.PaymentResult;
            var saleData = paymentResponse.SaleData;
            var poiData = paymentResponse.POIData;
            var response = paymentResponse.Response;
            // GetResultCode gives Success for Aborted and Cancel, so callers see Success with
            // status Cancelled.
            var posTransactionResponse = new TransactionResponse
            {
                Ids = new TransactionIdentification
                {
                    TransactionId = saleData.SaleTransactionID.TransactionID,
                    EFTTransactionId = poiData.POITransactionID.TransactionID
                },
                TransactionType = GetTransactionType(paymentResult.PaymentType),
                AuthorizationStatus = AuthorizationStatus.Cancelled,
                ResultCode = GetResultCode(response.Result, response.ErrorCondition),
                EftMessage = HandleResponseErrorCondition(response)
            };

            // Only the masked card number is copied; brand, expiry and token are not filled on
            // this path.
            if (paymentResult.PaymentInstrumentData.CardData != null)
            {
                posTransactionResponse.CardDetails.CardNumber = paymentResult.PaymentInstrumentData.CardData.MaskedPAN;
            }

            return posTransactionResponse;
        }

        /// <summary>
        /// A null condition means no error and gives Approved. Any condition not listed below gives
        /// Declined.
        /// </summary>
        private AuthorizationStatus GetAuthStatus(ErrorConditionType? authStatus)
        {
            // Logged at INFO on each call with the condition's value, which is empty when there is
            // none.
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseConstructor.GetAuthStatus() - authStatus=" + authStatus);

            if (authStatus == null)
            {
                return AuthorizationStatus.Approved;
            }

            if (authStatus.HasValue)
            {
                // Groups: Aborted, Busy, Cancel and NotFound give Cancelled; UnavailableDevice,
                // UnavailableService and UnreachableHost give TerminalOffline; NotAllowed,
                // InvalidCard, WrongPIN and every other condition give Declined.
                switch (authStatus)
                {
                    case ErrorConditionType.Aborted:
                    case ErrorConditionType.Busy:
                    case ErrorConditionType.Cancel:
                    case ErrorConditionType.NotFound:
                        return AuthorizationStatus.Cancelled;
                    case ErrorConditionType.UnavailableDevice:
                    case ErrorConditionType.UnavailableService:
                    case ErrorConditionType.UnreachableHost:
                        return AuthorizationStatus.TerminalOffline;
                    case ErrorConditionType.NotAllowed:
                    case ErrorConditionType.InvalidCard:
                    case ErrorConditionType.WrongPIN:
                        return AuthorizationStatus.Declined;
                    default:
                        return AuthorizationStatus.Declined;
                }
            }
            return AuthorizationStatus.Approved;
        }

        /// <summary>
        /// Maps the API result code for token payments: Authorised and Received give Approved,
        /// Cancelled gives Cancelled, Refused gives Declined, Pending gives Pending, and any other
        /// value or null gives None.
        /// </summary>
        private AuthorizationStatus GetAuthStatus(ResultCodeEnum? resultCode)
        {
            if (resultCode != null)
            {
                switch (resultCode)
                {
                    case ResultCodeEnum.Authorised:
                    case ResultCodeEnum.Received:
                        return AuthorizationStatus.Approved;
                    case ResultCodeEnum.Cancelled:
                        return AuthorizationStatus.Cancelled;
                    case ResultCodeEnum.Refused:
                        return AuthorizationStatus.Declined;
                    case ResultCodeEnum.Pending:
                        return AuthorizationStatus.Pending;
                }
            }

            return AuthorizationStatus.None; // Uses as unknown when no season found.
        }
        /// <summary>
        /// Only Refund and Normal payments are mapped; every other PaymentType gives Unknown.
        /// </summary>
        private TransactionType GetTransactionType(PaymentType type)
        {
            if (type == PaymentType.Refund)
            {
                return TransactionType.Refund;
            }
            if (type == PaymentType.Normal)
            {
                return TransactionType.Purchase;
            }

            return TransactionType.Unknown;
        }
        /// <summary>
        /// Cancel, Aborted and Refusal are reported as a Success result code. For those cases the
        /// real outcome is carried by AuthorizationStatus and EftMessage.
        /// </summary>
        private ResultCode GetResultCode(ResultType code, ErrorConditionType? errorCode)
        {
            // Examples: Failure with Refusal gives Success, Failure with WrongPIN gives Error, and
            // Failure with no condition gives Error.
            if (code == ResultType.Success)
            {
                return ResultCode.Success;
            }
            else if (errorCode.HasValue && (errorCode == ErrorConditionType.Cancel || errorCode == ErrorConditionType.Aborted || errorCode == ErrorConditionType.Refusal))
            {
                return ResultCode.Success;
            }
            return ResultCode.Error;
        }

        /// <summary>
        /// Success gives Approved, a Refusal failure gives Declined, and every other failure,
        /// including a cancelled one, gives Unknown.
        /// </summary>
        private GiftCardResultCode GetGiftCardResultCode(ResultType code, ErrorConditionType? errorCode)
        {
            if (code == ResultType.Success)
            {
                return GiftCardResultCode.Approved;
            }
            else if (errorCode.HasValue && errorCode == ErrorConditionType.Refusal)
            {
                return GiftCardResultCode.Declined;
            }
            return GiftCardResultCode.Unknown;
        }

        /// <summary>
        /// A stored-value account decides the tender only when card data is present too: GiftCard
        /// gives GiftCard, Other gives Loyalty, and any other account type falls through to the
        /// instrument type.
        /// </summary>
        private TenderType GetTenderType(PaymentInstrumentData paymentData)
        {
            if (paymentData == null)
            {
                return TenderType.Unknown;
            }

            if (paymentData.CardData != null && paymentData.StoredValueAccountID != null)
            {
                if (paymentData.StoredValueAccountID.StoredValueAccountType.Equals(StoredValueAccountType.GiftCard))
                {
                    return TenderType.GiftCard;
                }
                else if (paymentData.StoredValueAccountID.StoredValueAccountType.Equals(StoredValueAccountType.Other))
                {
                    return TenderType.Loyalty;
                }
            }

            // Card and Mobile count as Credit, Check and Cash count as Cash, and any other type
            // gives Unknown.
            switch (paymentData.PaymentInstrumentType)
            {
                case PaymentInstrumentType.Card:
                case PaymentInstrumentType.Mobile:
                    return TenderType.Credit;
                case PaymentInstrumentType.Check:
                case PaymentInstrumentType.Cash:
                    return TenderType.Cash;
                default:
                    return TenderType.Unknown;
            }
        }

        /// <summary>
        /// Walks the card's entry modes, and each recognised mode replaces the value from the one
        /// before it. Mobile and Scanned end the walk at once with their own result. Any other mode
        /// is treated as a PIN entry, picked by the online flag and the signature. With modes
        /// [MagStripe, Tapped] the result is CTL, and with no card data or no entry modes it is
        /// Unknown.
        /// </summary>
        private EFTVerificationMethod GetVerificationMethod(PaymentInstrumentData paymentData, bool online, bool signature)
        {
            if (paymentData == null)
            {
                return EFTVerificationMethod.Unknown;
            }

            var verificationMethod = EFTVerificationMethod.Unknown;

            if (paymentData.CardData != null)
            {
                foreach (var entryMode in paymentData.CardData.EntryMode)
                {
                    switch (entryMode)
                    {
                        case EntryModeType.Tapped:
                        case EntryModeType.Contactless:
                            verificationMethod = EFTVerificationMethod.CTL; // Contactless takes precedence to being keyed in or swiped.
                            continue;
                        case EntryModeType.MagStripe:
                            verificationMethod = signature ? EFTVerificationMethod.MagneticStripeAndSignature : EFTVerificationMethod.MagneticStripe;
                            continue;
                        case EntryModeType.Keyed:
                        case EntryModeType.Manual:
                            verificationMethod = EFTVerificationMethod.CNP;
                            continue;
                        case EntryModeType.Mobile:
                            return EFTVerificationMethod.Mobile;
                        case EntryModeType.Scanned:
                            return EFTVerificationMethod.None;
                        default:
                            if (online)
                            {
                                verificationMethod = signature ? EFTVerificationMethod.OnlinePINAndSignature : EFTVerificationMethod.OnlinePIN;
                            }
                            else
                            {
                                verificationMethod = signature ? EFTVerificationMethod.OfflinePINAndSignature : EFTVerificationMethod.OfflinePIN;
                            }
                            break;
                    }
                }
            }
            return verificationMethod;
        }

        private EFTVerificationMethod GetVerificationMethod(string[] methodArray)
        {
            // Null or empty input gives Unknown, so the indexing below is only reached with at
            // least one entry.
            if (methodArray == null || methodArray.Length == 0)
            {
                return EFTVerificationMethod.Unknown;
            }

            var entity = methodArray[0];

            // Only the first entry is checked, ignoring case. Unknown values give Unknown.
            if (entity.ToUpper().Equals("OFFLINEPIN"))
            {
                return EFTVerificationMethod.OfflinePIN;
            }
            else if (entity.ToUpper().Equals("SIGNATURECAPTURE"))
            {
                return EFTVerificationMethod.Signature;
            }
            else if (entity.ToUpper().Equals("CLESS_CHIP"))
            {
                return EFTVerificationMethod.CNP;
            }

            return EFTVerificationMethod.Unknown;
        }

        /// <summary>
        /// Reads the AdditionalResponse query string. Splitting on both '=' and '&amp;' gives one
        /// flat list where keys and values alternate, and each matched key moves i onto its value
        /// with ++i. Amounts arrive in minor units and are divided by 100, and only fill fields
        /// that are not already above zero. For example,
        /// "posAuthAmountValue=1250&amp;posAuthAmountCurrency=EUR" sets a zero total to 12.50 and
        /// the currency from "EUR".
        /// </summary>
        private void ProcessAdditionalResponse(Response response, ref TransactionResponse transactionResponse)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseCosntructor.ProcessAdditionalResponse()");
            if (!string.IsNullOrEmpty(response.AdditionalResponse))
            {
                var items = response.AdditionalResponse.Split('=', '&');

                if (items.Length > 0)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (items[i].Equals("posAuthAmountValue"))
                        {
                            if (transactionResponse.AmountBreakdown.TotalAmount <= 0)
                            {
                                transactionResponse.AmountBreakdown.TotalAmount = decimal.Parse(items[++i]) / 100;
                            }
                        }
                        else if (items[i].Equals("posAuthAmountCurrency"))
                        {
                            // The currency is replaced whenever the key is present, unlike the
                            // amounts, which are only filled when not yet set.
                            transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(items[++i]);
                        }
                        else if (items[i].Equals("paymentMethod"))
                        {
                            // The payment method replaces whatever card issuer was set before.
                            transactionResponse.CardDetails.CardIssuer = items[++i];
                        }
                        else if (items[i].Equals("posAmountCashbackValue"))
                        {
                            if (transactionResponse.AmountBreakdown.CashbackAmount <= 0)
                            {
                                transactionResponse.AmountBreakdown.CashbackAmount = decimal.Parse(items[++i]) / 100;
                            }
                        }
                        else if (items[i].Equals("posAmountGratuityValue"))
                        {
                            if (transactionResponse.AmountBreakdown.TipAmount <= 0)
                            {
                                transactionResponse.AmountBreakdown.TipAmount = decimal.Parse(items[++i]) / 100;
                            }
                        }
                        else if (items[i].Equals("posEntryMode"))
                        {
                            // The entry mode is only used while no verification method has been
                            // set, and is matched through the string overload of
                            // GetVerificationMethod.
                            if (transactionResponse.VerificationMethod.Equals(EFTVerificationMethod.None))
                            {
                                var methodArray = new string[] { items[++i] };
                                transactionResponse.VerificationMethod = GetVerificationMethod(methodArray);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a short text for the response's error condition and logs the condition with the
        /// decoded additional response at ERROR on every call. NotAllowed appends the decoded
        /// additional response, and Refusal returns the refusal reason from it.
        /// </summary>
        private string HandleResponseErrorCondition(Response response)
        {
            var errorCode = response.ErrorCondition;
            _pluginLogger.Log(LoggingLevel.ERROR, "ResponseConstructor.HandleResponseErrorCondition() - ErrorCondition: " + response.ErrorCondition + " - Adyen message: " + GetAdditionalResponseString(response.AdditionalResponse));

            if (errorCode.HasValue)
            {
                switch (errorCode.Value)
                {
                    case ErrorConditionType.Aborted:
                        return "Request aborted";
                    case ErrorConditionType.Busy:
                        return "Terminal busy, try again";
                    case ErrorConditionType.DeviceOut:
                        return "Terminal inactive";
                    case ErrorConditionType.Cancel:
                        return "Transaction canceled";
                    case ErrorConditionType.InsertedCard:
                        return "Inserted card";
                    case ErrorConditionType.InvalidCard:
                        return "Invalid card";
                    case ErrorConditionType.UnavailableDevice:
                        return "Unable to connect to device";
                    case ErrorConditionType.UnavailableService:
                        return "Unable to connect to gateway";
                    case ErrorConditionType.UnreachableHost:
                        return "Unable to connect to host";
                    case ErrorConditionType.WrongPIN:
                        return "Wrong PIN";
                    case ErrorConditionType.NotAllowed:
                        return "Not allowed - " + GetAdditionalResponseString(response.AdditionalResponse);
                    case ErrorConditionType.NotFound:
                        return "Not found";
                    case ErrorConditionType.PaymentRestriction:
                        return "Payment restriction";
                    case ErrorConditionType.Refusal:
                        return GetAdditionalResponseString(response.AdditionalResponse, true);
                    case ErrorConditionType.MessageFormat:
                        return "Missing parameter or malformed request. See log for details.";
                }
            }
            // Reached with no condition or an unlisted one; a null condition prints as an empty
            // string, giving "Unknown error , please see logs".
            return $"Unknown error {errorCode.ToString()}, please see logs";
        }

        /// <summary>
        /// A null response counts as failure. The error text is built only for its logging and then
        /// discarded, and HostConnection is thrown.
        /// </summary>
        private void EnsureResponseSuccess(Response response)
        {
            if (response?.Result != ResultType.Success)
            {
                HandleResponseErrorCondition(response);
                throw new EFTException(EFTException.EFTErrorCode.HostConnection, "Unable to process the request");
            }
        }

        /// <summary>
        /// Builds, but does not throw, the exception for an event notification; callers throw what
        /// it returns. In the message, '+' is replaced by a space, while the full URL decoding is
        /// only applied to the trace log.
        /// </summary>
        private EAException ProcessEventNotificationResponse(EventNotification eventResponse, TransactionType type)
        {
            var message = "Error processing " + type.ToString() + "\nEvent=" + eventResponse.EventToNotify + "\n" + eventResponse.EventDetails.Replace('+', ' ');

            _pluginLogger.Log(LoggingLevel.TRACE, HttpUtility.UrlDecode(eventResponse.EventDetails));

            return new EAException(EAException.EAErrorCode.CommunicationFailure, message);
        }

        /// <summary>
        /// A missing Response counts as failure, and the decoded additional response becomes the
        /// reason in both the log and the exception.
        /// </summary>
        private void EnsureTransactionStatusResponseSuccess(TransactionStatusResponse transactionStatusResponse)
        {
            if (transactionStatusResponse.Response?.Result == ResultType.Success)
            {
                return;
            }

            var message = "Failed to retrieve transaction. Reason: " + GetAdditionalResponseString(transactionStatusResponse.Response?.AdditionalResponse);
            _pluginLogger.Log(LoggingLevel.ERROR, message);

            throw new EFTException(EFTException.EFTErrorCode.HostConnection, message);
        }

        /// <summary>
        /// Turns any failure into a thrown exception and never returns. An EngineException is
        /// rethrown as is; anything else is logged with the decoded additional response and becomes
        /// CommunicationFailure or UnableToProcessResponse.
        /// </summary>
        private void HandleError(Exception e, SaleToPOIResponse adyenResponse)
        {
            if (e is EngineException)
            {
                throw e;
            }

            // For a status lookup, the caller's reply object is changed to carry the repeated
            // payload, so the original message's additional response is the one decoded below.
            if (adyenResponse.MessagePayload is TransactionStatusResponse transactionStatusResponse)
            {
                var repeatedMessageBody = transactionStatusResponse.RepeatedMessageResponse?.RepeatedResponseMessageBody;

                if (repeatedMessageBody?.MessagePayload != null)
                {
                    adyenResponse.MessagePayload = repeatedMessageBody.MessagePayload;
                }
            }

            var serializedResponse = GetAdditionalResponseString(adyenResponse);

            // A plain text search of the decoded details decides which exception is thrown:
            // "CommunicationFailure" gives an EAException, and anything else gives an
            // EFTException.
            if (serializedResponse.Contains("CommunicationFailure"))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not connect to device\nAdyen message:" + serializedResponse + "\nException message: " + e?.ToString());
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
            }

            _pluginLogger.Log(LoggingLevel.ERROR, "Could not parse payment response: \nAdyen message:" + serializedResponse + "\nException message: " + e?.ToString());
            throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal");
        }

        /// <summary>
        /// Picks the AdditionalResponse of each known payload type and decodes it. Event details
        /// are returned as they are, undecoded, and any other type gives an empty string.
        /// </summary>
        private string GetAdditionalResponseString(SaleToPOIResponse adyenResponse)
        {
            switch (adyenResponse.MessagePayload)
            {
                case EventNotification eventResponse:
                    return eventResponse.EventDetails;
                case PaymentResponse paymentResponse:
                    return GetAdditionalResponseString(paymentResponse.Response.AdditionalResponse);
                case ReversalResponse reversalResponse:
                    return GetAdditionalResponseString(reversalResponse.Response.AdditionalResponse);
                case TransactionStatusResponse transactionStatusResponse:
                    return GetAdditionalResponseString(transactionStatusResponse.Response.AdditionalResponse);
                case GetTotalsResponse totalResponse:
                    return GetAdditionalResponseString(totalResponse.Response.AdditionalResponse);
                case ReconciliationResponse reconciliationResponse:
                    return GetAdditionalResponseString(reconciliationResponse.Response.AdditionalResponse);
                case LoginResponse loginResponse:
                    return GetAdditionalResponseString(loginResponse.Response.AdditionalResponse);

                default:
                    return "";
            }
        }

        /// <summary>
        /// Decodes an AdditionalResponse value. Text that decodes as base64 is read as UTF-8 and
        /// then tried as JSON; text that does not is URL-decoded instead. Null input fails the
        /// base64 step and goes to URL decoding.
        /// </summary>
        private string GetAdditionalResponseString(string additionalResponse, bool isRefusalResponse = false)
        {
            string returnString = "";
            bool decoded = true;
            try
            {
                returnString = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(additionalResponse));
                _pluginLogger.Log(LoggingLevel.TRACE, returnString);
            }
            catch
            {
                decoded = false;
            }

            if (!decoded)
            {
                returnString = HttpUtility.UrlDecode(additionalResponse);
                _pluginLogger.Log(LoggingLevel.TRACE, returnString);
            }
            else
            {
                try
                {
                    // A decoded text that is not JSON makes this parse throw, and the catch below
                    // keeps the decoded text unchanged.
                    dynamic jObject = JObject.Parse(returnString);
                    // The refusal reason is returned only when the caller asked for it and the
                    // field exists; otherwise the message field is used.
                    if (isRefusalResponse && jObject.refusalReason != null)
                    {
                        returnString = jObject.refusalReason;
                    }
                    else if (jObject.message != null)
                    {
                        // When the message mentions a reason, the text is cut from "Reason: " in
                        // the whole decoded JSON up to the first '.' after it; a JSON text
                        // containing "Reason: Card blocked." gives "Reason: Card blocked".
                        if (jObject.message.ToString().Contains("Reason:"))
                        {
                            string reason = returnString.Substring(returnString.IndexOf("Reason: "));
                            if (reason.Contains("."))
                            {
                                returnString = reason.Substring(0, reason.IndexOf("."));
                            }
                            else
                            {
                                returnString = reason;
                            }
                        }
                        else
                        {
                            returnString = jObject.message;
                        }
                    }
                }
                catch
                {
                    //Do nothing
                }
            }

            return returnString;
        }

        /// <summary>
        /// The customer copy is the second entry, so an array with fewer than two receipts gives
        /// null.
        /// </summary>
        private Receipt CreateCustomerReceipt(PaymentReceipt[] adyenReceipt, bool mandatory)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "CustomerReceipt:\n");
            return (adyenReceipt != null && adyenReceipt.Length > 1) ? CreateDefaultReceipt(adyenReceipt[1], new Receipt(ReceiptType.Customer, mandatory)) : (Receipt)null;
        }

        /// <summary>
        /// The merchant copy is the first entry, so only a null or empty array gives null.
        /// </summary>
        private Receipt CreateMerchantReceipt(PaymentReceipt[] adyenReceipt, bool mandatory)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "MerchantReceipt:\n");
            return (adyenReceipt != null && adyenReceipt.Length > 0) ? CreateDefaultReceipt(adyenReceipt[0], new Receipt(ReceiptType.Merchant, mandatory)) : (Receipt)null;
        }

        /// <summary>
        /// Lays out one Adyen receipt. Each OutputText line is a URL-style string of name, key and
        /// value pairs, and a bold style makes its lines bold. The last decoded name is kept in
        /// temp, across pairs and across lines, and used by the key or value that follows. filler
        /// is passed by reference to every ReceiptService call, so that state carries from line to
        /// line. Any exception stops parsing, is logged, and the receipt built so far is still
        /// returned.
        /// </summary>
        private Receipt CreateDefaultReceipt(PaymentReceipt adyenReceipt, Receipt receipt)
        {
            string filler = string.Empty;
            string temp = string.Empty;

            try
            {
                foreach (var output in adyenReceipt.OutputContent.OutputText)
                {
                    var weight = TextWeight.NORMAL;
                    if (output.CharacterStyle == CharacterStyleType.Bold)
                    {
                        weight = TextWeight.BOLD;
                    }

                    // Splitting on both '=' and '&' gives alternating keys and values; the text
                    // "name=Total&value=10.00" gives [name, Total, value, 10.00] and prints Total
                    // on the left and 10.00 on the right.
                    var items = output.Text.Split('=', '&');

                    for (int i = 0; i < items.Length; i++)
                    {
                        if (items[i] == "name")
                        {
                            // The index on the left is evaluated first, so both sides refer to the
                            // item after the "name" key and the decoded text replaces it in place.
                            items[++i] = HttpUtility.UrlDecode(items[i]);
                            temp = items[i];
                        }
                        else if (items[i].Equals("key"))
                        {
                            // Key values are compared in lower case, so the check ignores the case
                            // used by the terminal.
                            var temporary = items[++i].ToLower();
                            if (temporary.Equals("cardholderheader") || temporary.Equals("merchanttitle")
                                || temporary.Equals("retain") || temporary.Equals("thanks") || temporary.Equals("retain"))
                            {
                                // Header-like keys print the stored name alone on the left of the
                                // line.
                                receipt = ReceiptService.AlignLineAndCreateLine(temp, "", receiptWidth, weight, receipt, ref filler);
                                continue;
                            }
                            else if (temporary.Equals("dccexpl"))
                            {
                                // This key's text is wrapped on spaces to the receipt width, and
                                // the wrapped lines are added directly.
                                var lines = ReceiptService.SplitStringOnSpace(temp, receiptWidth);
                                receipt.Lines.AddRange(lines);
                                continue;
                            }
                            else if (temporary.Equals("filler"))
                            {
                                // A filler key adds a blank line through the overload that takes
                                // no text weight.
                                receipt = ReceiptService.AlignLineAndCreateLine("", "", receiptWidth, receipt, ref filler);
                                continue;
                            }
                            else if (temporary.Equals("refused") || temporary.Equals("approved") || temporary.Equals("void"))
                            {
                                // Outcome keys print the stored name on the right of the line.
                                receipt = ReceiptService.AlignLineAndCreateLine("", temp, receiptWidth, weight, receipt, ref filler);
                                continue;
                            }
                        }
                        else if (items[i] == "value")
                        {
                            // Decoded in place like names, then printed beside the last stored
                            // name.
                            items[++i] = HttpUtility.UrlDecode(items[i]);
                            receipt = ReceiptService.AlignLineAndCreateLine(temp, items[i], receiptWidth, weight, receipt, ref filler);
                            continue;
                        }
                    }
                }

                // The finished receipt text is logged at INFO for each receipt built.
                _pluginLogger.Log(LoggingLevel.INFO, receipt.GetReceiptText());
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse receipt, continuing with transaction. Exception: " + e?.ToString());
            }

            return receipt;
        }
    }
}
