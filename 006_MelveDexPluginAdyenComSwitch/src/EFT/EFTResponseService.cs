/*
 * Turns Adyen terminal replies into the domain TransactionResponse. The public entry points take a
 * SaleToPOIResponse, pick a processor by payload type (reversal, payment, transaction status or
 * event notification), and fill in ids, amounts, card details, verification method, result code,
 * authorization status and receipts. The notification and timed-out refund variants first build
 * from the initial terminal reply and then overwrite selected fields. The terminal's
 * AdditionalResponse text is read in two forms: as decoded JSON for instalment, funding source,
 * payment method and tokenization data, and as raw key=value&key=value pairs for amounts,
 * currency, issuer and entry mode. Failures inside the entry points go to the injected error
 * service, and event notifications become thrown exceptions.
 */
using Adyen.Model.Notification;
using Adyen.Model.TerminalApi;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT.Token;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using HttpUtility = System.Web.HttpUtility;
using TransactionIdentification = MelveDex.Domain.EFT.TransactionIdentification;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT
{
    /// <summary>
    /// Apart from the injected services, this class holds no state. The services are set once in
    /// the constructor and only read afterwards, so no call depends on an earlier one.
    /// </summary>
    internal class EFTResponseService : IEFTResponseService
    {
        /// <summary>
        /// The logger traces each step. The enum parser maps Adyen result, error, payment type,
        /// instrument and entry data to domain enums. The receipt parser builds receipts. The base
        /// response service decodes AdditionalResponse and describes error conditions. The error
        /// service handles exceptions caught by the public builders.
        /// </summary>
        private readonly IPluginLogger _pluginLogger;
        private readonly IEnumParsingService _enumParsingService;
        private readonly IReceiptParsingService _receiptParsingService;
        private readonly IBaseResponseService _baseResponseService;
        private readonly IErrorService _errorService;

        public EFTResponseService(IPluginLogger pluginLogger,
                                  IEnumParsingService enumParsingService,
                                  IReceiptParsingService receiptParsingService,
                                  IBaseResponseService baseResponseService,
                                  IErrorService errorService)
        {
            _pluginLogger = pluginLogger;
            _enumParsingService = enumParsingService;
            _receiptParsingService = receiptParsingService;
            _baseResponseService = baseResponseService;
            _errorService = errorService;
        }

        /// <summary>
        /// Dispatches on the runtime type of MessagePayload. Any exception is passed, together with
        /// the raw reply, to the error service. This includes the EAException built from an event
        /// notification and the EFTException for an unexpected payload. If HandleError returns
        /// normally, the caller receives null instead of a response.
        /// </summary>
        public TransactionResponse ConstructTransactionResponse(SaleToPOIResponse adyenResponse,
            TransactionType type, BaseRequest baseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ResponseConstructor.ConstructTransactionResponse()");
            try
            {
                var payload = adyenResponse.MessagePayload;
                switch (payload)
                {
                    case ReversalResponse: return ProcessReversalResponse(payload as ReversalResponse, type, baseRequest);
                    // ProcessEventNotificationResponse returns the exception rather than throwing
                    // it, so the throw here sends it straight to the catch below.
                    case EventNotification: throw ProcessEventNotificationResponse(payload as EventNotification, type);
                    case PaymentResponse: return ProcessTransactionResponse(payload as PaymentResponse, type, baseRequest);
                    default:
                        _pluginLogger.Log(LoggingLevel.ERROR, "Received unexpected response from the device, got: " +
                                                              adyenResponse.MessagePayload.GetType() +
                                                              " Expected: ReversalResponse, EventNotification or PaymentResponse");
                        throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal");
                }
            }
            catch (Exception e)
            {
                _errorService.HandleError(e, adyenResponse);
                return null;
            }
        }

        /// <summary>
        /// Returns true only for a ReversalResponse whose Result is Success. A payment or event
        /// payload, or a reversal with no Response, gives false.
        /// </summary>
        public bool IsReferencedRefundRequestSuccessful(SaleToPOIResponse adyenResponse)
        {
            return adyenResponse.MessagePayload is ReversalResponse reversalResponse &&
                   reversalResponse.Response?.Result == ResultType.Success;
        }

        /// <summary>
        /// Builds the normal response from the initial reply, then overrides its type, result,
        /// status and message. The message uses the lower-cased enum name, so
        /// TransactionType.Refund produces "The refund request has been sent to the terminal...".
        /// </summary>
        public TransactionResponse ConstructTimedOutReferencedRefundResponse(BaseRequest baseRequest,
            SaleToPOIResponse initialResponse,
            TransactionType transactionType)
        {
            var transactionResponse = ConstructTransactionResponse(initialResponse, transactionType, baseRequest);
            var type = transactionType.ToString().ToLower();
            transactionResponse.TransactionType = transactionType;
            // A refund that timed out is reported as Success with status None. The request
            // reached the terminal, but its outcome is not known.
            transactionResponse.ResultCode = ResultCode.Success;
            transactionResponse.AuthorizationStatus = AuthorizationStatus.None;
            transactionResponse.EftMessage =
                "The " + type + " request has been sent to the terminal but no response was received within the time limit.";

            return transactionResponse;
        }

        /// <summary>
        /// Merges an Adyen notification into the response built from the initial terminal reply.
        /// The notification's merchant reference, amount and success flag take precedence over what
        /// the terminal returned.
        /// </summary>
        public TransactionResponse ConstructTransactionResponse(NotificationRequestItem notificationRequestItem,
            SaleToPOIResponse initialResponse,
            TransactionType type, BaseRequest baseRequest)
        {
            // Start building a response from the already constructed initialResponse
            var transactionResponse = ConstructTransactionResponse(initialResponse, type, baseRequest);

            transactionResponse.Ids.TransactionId = notificationRequestItem.MerchantReference;
            // Notification amounts are in minor units, so a Value of 1250 becomes 12.50m. The
            // decimal cast and the 100.0m divisor keep the division in decimal, so no fraction is
            // lost.
            transactionResponse.AmountBreakdown.TotalAmount =
                (decimal) notificationRequestItem.Amount.Value.Value / 100.0m;

            if (notificationRequestItem.Success)
            {
                transactionResponse.ResultCode = ResultCode.Success;
                transactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
            }
            else
            {
                // ResultCode is left as the initial response set it. Only the authorization status
                // is lowered to None.
                transactionResponse.AuthorizationStatus = AuthorizationStatus.None;
            }

            return transactionResponse;
        }


        /// <summary>
        /// Reads the result of a transaction status query. A status reply that is not Success
        /// throws. Otherwise the repeated message's category picks the processor: Reversal is
        /// rebuilt as a Refund, and any other category as a Purchase. Exceptions go to the error
        /// service as in ConstructTransactionResponse, giving null if HandleError returns.
        /// </summary>
        public TransactionResponse ConstructStatusResponse(SaleToPOIResponse adyenResponse)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ResponseConstructor.ConstructStatusResponse()");
            try
            {
                if (adyenResponse.MessagePayload is TransactionStatusResponse transactionStatusResponse)
                {
                    EnsureTransactionStatusResponseSuccess(transactionStatusResponse);

                    return transactionStatusResponse.RepeatedMessageResponse.MessageHeader.MessageCategory ==
                        MessageCategoryType.Reversal
                        ? ProcessReversalResponse(transactionStatusResponse.RepeatedMessageResponse.RepeatedResponseMessageBody.MessagePayload,
                            TransactionType.Refund)
                        : ProcessTransactionResponse(transactionStatusResponse.RepeatedMessageResponse
                                    .RepeatedResponseMessageBody
                                    .MessagePayload,
                            TransactionType.Purchase);
                }

                if (adyenResponse.MessagePayload is EventNotification eventResponse)
                {
                    // An event during a status query has no known transaction type, so Unknown
                    // appears in the exception message.
                    throw ProcessEventNotificationResponse(eventResponse, TransactionType.Unknown);
                }

                _pluginLogger.Log(LoggingLevel.ERROR, "Received unexpected response from the device, got: " +
                                                      adyenResponse.MessagePayload.GetType() +
                                                      " Expected: TransactionStatusResponse");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse,
                    "Could not parse the response from the terminal");
            }
            catch (Exception e)
            {
                _errorService.HandleError(e, adyenResponse);
                return null;
            }
        }

        /// <summary>
        /// Returns quietly on Success. Any other result, or a missing Response, throws EFTException
        /// with code Unknown, and its message carries the decoded AdditionalResponse text. The
        /// caller's catch then hands that exception to the error service.
        /// </summary>
        private void EnsureTransactionStatusResponseSuccess(TransactionStatusResponse transactionStatusResponse)
        {
            if (transactionStatusResponse.Response?.Result == ResultType.Success) return;
            var additionalResponse = _baseResponseService.GetAdditionalResponseString(transactionStatusResponse.Response?.AdditionalResponse);
            var failureMessage = $"Failed to retrieve transaction. Reason: {additionalResponse}";
            _pluginLogger.Log(LoggingLevel.WARNING, failureMessage);
            throw new EFTException(EFTException.EFTErrorCode.Unknown, failureMessage);
        }

        /// <summary>
        /// Builds a reversal response. A reply lacking POIData or Response throws
        /// NullReferenceException here, and that exception reaches the caller's catch.
        /// </summary>
        private TransactionResponse ProcessReversalResponse(ReversalResponse reversalResponse, TransactionType type,
            BaseRequest baseRequest = null)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ResponseConstructor.ProcessReversalResponse()");
            var poiData = reversalResponse.POIData;
            var response = reversalResponse.Response;
            // Without a base request (a status query), the request data stays empty, but the POI
            // ids, type and result code are filled in all the same.
            var transactionResponse = new TransactionResponse(baseRequest ?? new BaseRequest())
                {
                    Ids = new TransactionIdentification
                    {
                        TransactionId = baseRequest?.TransactionId ?? string.Empty,
                        EFTTransactionId = poiData.POITransactionID.TransactionID,
                        TransactionDateTime = poiData.POITransactionID.TimeStamp.ToString()
                    },
                    TransactionType = type,
                    ResultCode = _enumParsingService.GetResultCode(response.Result, response.ErrorCondition),
                    AuthorizationStatus = AuthorizationStatus.Approved
                };

            // This replaces the Approved value from the initializer above, so the status always
            // comes from the error condition.
            transactionResponse.AuthorizationStatus = _enumParsingService.GetAuthStatus(response.ErrorCondition);

            // Runs before the receipts are built, so the response passed to the mandatory-print
            // checks already holds the fields decoded from AdditionalResponse.
            ProcessAdditionalResponse(response, ref transactionResponse);

            transactionResponse.CustomerReceipt = _receiptParsingService.CreateCustomerReceipt(reversalResponse.PaymentReceipt,
                ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse));

            transactionResponse.MerchantReceipt = _receiptParsingService.CreateMerchantReceipt(reversalResponse.PaymentReceipt,
                ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse));

            return transactionResponse;
        }

        /// <summary>
        /// Fills response fields from the terminal's AdditionalResponse. First the text is decoded
        /// through the base response service and parsed as JSON; if that yields a PaymentMethod,
        /// the issuer is set and the method stops. Otherwise the raw text is scanned as key=value
        /// pairs. The ref parameter is only mutated, never reassigned.
        /// </summary>
        public void ProcessAdditionalResponse(Response response, ref TransactionResponse transactionResponse)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG,
                "ResponseConstructor.ProcessAdditionalResponse(), AdditionalResponse: " +
                response?.AdditionalResponse);
            if (string.IsNullOrEmpty(response?.AdditionalResponse)) return;

            // Splitting on both separators flattens the pairs into alternating keys and values.
            // For example, "posAuthAmountValue=1000&posAuthAmountCurrency=EUR" becomes
            // [posAuthAmountValue, 1000, posAuthAmountCurrency, EUR]. A case that reads its value
            // with ++i also skips that value. Where a case does not read its value, the loop
            // visits the value next as an ordinary element.
            var responseArray = response.AdditionalResponse.Split('=', '&');
            _pluginLogger.Log(LoggingLevel.INFO, "Decoding Additional Response");

            var additionalResponseString = _baseResponseService.GetAdditionalResponseString(response.AdditionalResponse);
            // Replaces any AdditionalData already on the response. The new list is empty when the
            // decoded text is not JSON.
            transactionResponse.AdditionalData = AddInstalmentDataToResponse(additionalResponseString);

            // Only the "PaymentMethod" entry from the JSON is used here. An issuer already on the
            // response is overwritten, with an empty string when the JSON has no such entry, and
            // that empty value lets the raw scan below try again.
            transactionResponse.CardDetails.CardIssuer = 
                transactionResponse.AdditionalData.Find(x => x.Key.Equals("PaymentMethod"))?.Value ?? string.Empty;

            if (!string.IsNullOrEmpty(transactionResponse.CardDetails.CardIssuer))
            {
                return;
            }

            if (responseArray.Length == 0)
            {
                return;
            }

            // Keys are matched exactly and case-sensitively, and unknown keys are ignored.
            for (var i = 0; i < responseArray.Length; i++)
            {
                switch (responseArray[i])
                {
                    case "posAuthAmountValue":
                        // Amounts fill only fields that are still zero or negative, so values set
                        // earlier are kept. Raw values are in minor units: "1000" becomes 10.
                        if (transactionResponse.AmountBreakdown.TotalAmount <= 0)
                        {
                            transactionResponse.AmountBreakdown.TotalAmount = decimal.Parse(responseArray[++i]) / 100;
                        }

                        break;
                    // Unlike the amounts, the currency is always overwritten.
                    case "posAuthAmountCurrency":
                        transactionResponse.AmountBreakdown.CurrencyCode =
                            CurrencyCodeService.Instance.GetCurrencyCode(responseArray[++i]);
                        break;
                    case "paymentMethod":
                        transactionResponse.CardDetails.CardIssuer = responseArray[++i];
                        break;
                    case "posAmountCashbackValue":
                        if (transactionResponse.AmountBreakdown.CashbackAmount <= 0)
                        {
                            transactionResponse.AmountBreakdown.CashbackAmount = decimal.Parse(responseArray[++i]) / 100;
                        }

                        break;
                    case "posAmountGratuityValue":
                        if (transactionResponse.AmountBreakdown.TipAmount <= 0)
                        {
                            transactionResponse.AmountBreakdown.TipAmount = decimal.Parse(responseArray[++i]) / 100;
                        }

                        break;
                    case "posEntryMode":
                        // The entry mode is used only while the verification method is still
                        // Unknown, so a method set earlier is kept.
                        if (transactionResponse.VerificationMethod.Equals(EFTVerificationMethod.Unknown))
                        {
                            // The enum service takes an array, so the single entry mode is wrapped
                            // in a one-element array.
                            var responses = new[] {responseArray[++i]};
                            transactionResponse.VerificationMethod = _enumParsingService.GetVerificationMethod(responses);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Builds the exception but does not throw it; callers throw it. In the message only '+' is
        /// turned into a space, while the log line gets the fully URL-decoded details. For example,
        /// "a+b%3Dc" appears as "a b%3Dc" in the message and as "a b=c" in the log.
        /// </summary>
        private EAException ProcessEventNotificationResponse(EventNotification eventResponse, TransactionType type)
        {
            var eventMessage = "Error processing " +
                               type + "\nEvent=" + eventResponse.EventToNotify +
                               "\n" + eventResponse.EventDetails.Replace('+', ' ');

            _pluginLogger.Log(LoggingLevel.INFO, HttpUtility.UrlDecode(eventResponse.EventDetails));
            return new EAException(EAException.EAErrorCode.Unknown, eventMessage);
        }

        /// <summary>
        /// Builds a payment response. Cancelled or aborted failures take a separate, shorter path.
        /// Otherwise the ids are copied first; then, when PaymentResult exists, the type, tender,
        /// card, amounts, auth code and additional data. A missing PaymentResult counts as a
        /// failure even when Result is not Failure. Any exception inside the try is logged and
        /// rethrown as EFTException with code UnableToProcessResponse, wrapping the original.
        /// </summary>
        public TransactionResponse ProcessTransactionResponse(PaymentResponse paymentResponse,
            TransactionType type,
            BaseRequest baseRequest = null)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ResponseConstructor.ProcessTransactionResponse()");
            var paymentResult = paymentResponse.PaymentResult;
            var saleData = paymentResponse.SaleData;
            var poiData = paymentResponse.POIData;
            var response = paymentResponse.Response;

            // With no BaseRequest, as in status queries, an empty response is built instead of one
            // seeded from the request.
            var transactionResponse = baseRequest != null ? new TransactionResponse(baseRequest) : new TransactionResponse();
            // Only Failure counts as an error here. Any other Result takes the success path below,
            // provided PaymentResult is present.
            var errorOccurred = response.Result.Equals(ResultType.Failure);
            if (errorOccurred
                && response.ErrorCondition.HasValue
                && (response?.ErrorCondition is ErrorConditionType.Aborted ||
                    response?.ErrorCondition == ErrorConditionType.Cancel))
            {
                // This return happens before the try, so exceptions from the cancel path are not
                // wrapped in EFTException here. When called from ConstructTransactionResponse or
                // ConstructStatusResponse, their catch still receives those exceptions.
                return ProcessCanceledTransactionResponse(paymentResponse);
            }

            try
            {
                // Common fields
                if (!string.IsNullOrEmpty(saleData?.SaleReferenceID))
                {
                    transactionResponse.Ids.MerchantOrderId = saleData.SaleReferenceID;
                }

                if (saleData?.SaleTransactionID != null)
                {
                    transactionResponse.Ids.TransactionId = saleData.SaleTransactionID.TransactionID;
                }

                // The EFT id and the date fall back to empty strings. The date is the sale
                // timestamp, not the POI one.
                transactionResponse.Ids.EFTTransactionId = poiData?.POITransactionID?.TransactionID ?? string.Empty;
                transactionResponse.Ids.TransactionDateTime = saleData?.SaleTransactionID != null
                    ? saleData.SaleTransactionID.TimeStamp.ToString()
                    : string.Empty;

                if (paymentResult == null)
                {
                    _pluginLogger.Log(LoggingLevel.FATAL,
                        $"Payment result is missing. ErrorCondition: {response.ErrorCondition}");
                    _pluginLogger.Log(LoggingLevel.FATAL, _baseResponseService.HandleResponseErrorCondition(response));
                    errorOccurred = true;
                }
                else
                {
                    // An explicit type wins; only Unknown is resolved from the terminal's
                    // PaymentType.
                    transactionResponse.TransactionType =
                        type == TransactionType.Unknown ? _enumParsingService.GetTransactionType(paymentResult.PaymentType) : type;

                    transactionResponse.TenderType = _enumParsingService.GetTenderType(paymentResult.PaymentInstrumentData);

                    if (paymentResult.PaymentInstrumentData?.CardData != null)
                    {
                        transactionResponse.CardDetails.CardNumber =
                            paymentResult.PaymentInstrumentData.CardData.MaskedPAN ?? string.Empty;
                        transactionResponse.CardDetails.CardIssuer =
                            paymentResult.PaymentInstrumentData.CardData.PaymentBrand ?? string.Empty;
                        transactionResponse.CardDetails.CardExpiryDate =
                            paymentResult.PaymentInstrumentData.CardData.SensitiveCardData?.ExpiryDate ?? string.Empty;
                        transactionResponse.Token = paymentResult.PaymentInstrumentData.CardData.PaymentToken?.TokenValue ??
                                                    string.Empty;
                    }

                    if (paymentResult.AmountsResp != null)
                    {
                        // AmountsResp values are used as given, without the division by 100
                        // applied to AdditionalResponse and notification amounts. A missing value
                        // becomes 0.
                        transactionResponse.AmountBreakdown.TotalAmount = paymentResult.AmountsResp.AuthorizedAmount ?? 0m;
                        transactionResponse.AmountBreakdown.CurrencyCode =
                            CurrencyCodeService.Instance.GetCurrencyCode(paymentResult.AmountsResp.Currency);
                        transactionResponse.AmountBreakdown.TipAmount = paymentResult.AmountsResp.TipAmount ?? 0m;
                        transactionResponse.AmountBreakdown.CashbackAmount = paymentResult.AmountsResp.CashBackAmount ?? 0m;
                    }

                    if (paymentResult.PaymentAcquirerData != null)
                    {
                        transactionResponse.Ids.AuthCode = paymentResult.PaymentAcquirerData.ApprovalCode ?? string.Empty;
                    }

                    // Structured instalment data wins. The JSON in AdditionalResponse is used only
                    // when PaymentResult has no Instalment. In that case its PaymentMethod
                    // replaces the PaymentBrand issuer set above, or clears it when absent.
                    if (paymentResult.Instalment != null)
                    {
                        transactionResponse.AdditionalData = AddInstalmentDataToResponse(paymentResult, transactionResponse);
                    }
                    else if (!string.IsNullOrEmpty(response?.AdditionalResponse))
                    {
                        var additionalResponseString = _baseResponseService.GetAdditionalResponseString(response.AdditionalResponse);
                        transactionResponse.AdditionalData = AddInstalmentDataToResponse(additionalResponseString);

                        transactionResponse.CardDetails.CardIssuer = transactionResponse.AdditionalData
                            .Find(x => x.Key.Equals("PaymentMethod"))?.Value ?? string.Empty;
                    }
                }


                if (!errorOccurred)
                {
                    // A null CapturedSignature or SignaturePoint makes the lifted comparison
                    // false, so hasSignature is true only for a non-empty signature. A missing
                    // OnlineFlag counts as online.
                    var hasSignature = paymentResult.CapturedSignature?.SignaturePoint?.Length > 0;
                    var onlineResult = paymentResult.OnlineFlag ?? true;

                    transactionResponse.VerificationMethod =
                        _enumParsingService.GetVerificationMethod(paymentResult.PaymentInstrumentData, onlineResult, hasSignature);

                    transactionResponse.ResultCode = ResultCode.Success;
                    transactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;

                    // Token data comes from the tokenization keys in AdditionalResponse; absent
                    // keys give an empty Id and Value.
                    transactionResponse.TokenData = GetTokenDataFromAdditionalResponse(paymentResponse.Response);

                    // Receipts are built after the result and status are set, because the
                    // mandatory-print checks receive this response.
                    transactionResponse.CustomerReceipt = _receiptParsingService.CreateCustomerReceipt(paymentResponse.PaymentReceipt,
                        ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse));

                    transactionResponse.MerchantReceipt = _receiptParsingService.CreateMerchantReceipt(paymentResponse.PaymentReceipt,
                        ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse));
                }
                else
                {
                    // On failure no receipts or token data are set. The message, status and result
                    // all come from the Adyen error condition.
                    transactionResponse.EftMessage = _baseResponseService.HandleResponseErrorCondition(response);
                    transactionResponse.AuthorizationStatus = _enumParsingService.GetAuthStatus(response.ErrorCondition);
                    transactionResponse.ResultCode = _enumParsingService.GetResultCode(response.Result, response.ErrorCondition);
                }
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.WARNING,
                    "Unable to construct TransactionResponse from Adyen PaymentResponse" + e.Message);
                throw new EFTException(EFTException
                        .EFTErrorCode.UnableToProcessResponse,
                    "Could not parse the response from the terminal", e);
            }

            return transactionResponse;
        }

        /// <summary>
        /// Reads instalments, funding source and payment method from the additionalData object of a
        /// JSON string, adding entries in that fixed order. Any parse failure, including non-JSON
        /// or null text, returns an empty list. Within this class, only the "PaymentMethod" entry
        /// is looked up again.
        /// </summary>
        private List<AdditionalData> AddInstalmentDataToResponse(string jsonString)
        {
            var additionalData = new List<AdditionalData>();
            
            // dynamic lets the nested additionalData properties be read by name. A missing
            // property yields null instead of throwing, and the null-conditional checks below rely
            // on that.
            dynamic properties;
            try
            {
                properties = JObject.Parse(jsonString);
            }
            catch (Exception)
            {
                //We cannot parse the additional data - It is not JSON
                return additionalData;
            }

            // An installments value of 0 is skipped, so only non-zero instalment counts are added.
            if (properties?.additionalData?.installments != null && properties.additionalData.installments != 0)
            {
                additionalData.Add(new AdditionalData
                {
                    Key = "Installments",
                    Value = properties.additionalData.installments
                });
            }

            if (properties?.additionalData?.fundingSource != null)
            {
                additionalData.Add(new AdditionalData
                {
                    Key = "FundingSource",
                    Value = properties.additionalData.fundingSource
                });
            }
            
            if (properties?.additionalData?.paymentMethod != null)
            {
                additionalData.Add(new AdditionalData
                {
                    Key = "PaymentMethod",
                    Value = properties.additionalData.paymentMethod
                });
            }

            return additionalData;
        }

        /// <summary>
        /// Copies structured instalment fields into key/value pairs. PERIOD_UNIT is always added.
        /// The other fields are added only when present, and the three amounts only when their
        /// Specified flag is true. Amounts are written with two decimals, so 12.5 becomes "12.50".
        /// Instalment is dereferenced directly, so the caller must check it for null first, as
        /// ProcessTransactionResponse does.
        /// </summary>
        public List<AdditionalData> AddInstalmentDataToResponse(PaymentResult paymentResult,
            TransactionResponse melveDexResponse)
        {
            var instalment = paymentResult.Instalment;
            var additionalData = new List<AdditionalData>();
            additionalData.Add(new AdditionalData {Key = "PERIOD_UNIT", Value = instalment.PeriodUnit.ToString()});
            if (instalment.TotalNbOfPayments != null)
            {
                additionalData.Add(new AdditionalData
                    {Key = "TOTAL_NB_OF_PAYMENTS", Value = instalment.TotalNbOfPayments.Value.ToString()});
            }

            if (instalment.SequenceNumber != null)
            {
                additionalData.Add(new AdditionalData
                    {Key = "SEQUENCE_NUMBER", Value = instalment.SequenceNumber.Value.ToString()});
            }

            if (instalment.Period != null)
            {
                additionalData.Add(new AdditionalData {Key = "PERIOD", Value = instalment.Period.Value.ToString()});
            }

            if (!string.IsNullOrEmpty(instalment?.InstalmentType))
            {
                additionalData.Add(new AdditionalData {Key = "INSTALMENT_TYPE", Value = instalment.InstalmentType});
            }

            if (!string.IsNullOrEmpty(instalment.PlanID))
            {
                additionalData.Add(new AdditionalData {Key = "PLAN_ID", Value = instalment.PlanID});
            }

            if (!string.IsNullOrEmpty(instalment.FirstPaymentDate))
            {
                additionalData.Add(new AdditionalData {Key = "FIRST_PAYMENT_DATE", Value = instalment.FirstPaymentDate});
            }

            if (instalment.CumulativeAmountSpecified != null && instalment.CumulativeAmountSpecified.Value)
            {
                additionalData.Add(new AdditionalData
                    {Key = "CUMULATIVE_AMOUNT", Value = instalment.CumulativeAmount.Value.ToString("F2")});
            }

            if (instalment.FirstAmountSpecified != null && instalment.FirstAmountSpecified.Value)
            {
                additionalData.Add(new AdditionalData
                    {Key = "FIRST_AMOUNT", Value = instalment.FirstAmount.Value.ToString("F2")});
            }

            if (instalment.ChargesSpecified != null && instalment.ChargesSpecified.Value)
            {
                additionalData.Add(new AdditionalData
                    {Key = "CHARGES", Value = instalment.Charges.Value.ToString("F2")});
            }

            return additionalData;
        }

        /// <summary>
        /// Unlike ProcessTransactionResponse, this path keeps the ids and the card number null when
        /// the terminal sends none, instead of using empty strings. It also attaches no
        /// BaseRequest.
        /// </summary>
        public TransactionResponse ProcessCanceledTransactionResponse(PaymentResponse paymentResponse)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ResponseConstructor.ProcessCanceledTransactionResponse()");
            var paymentResult = paymentResponse.PaymentResult;
            var saleData = paymentResponse.SaleData;
            var poiData = paymentResponse.POIData;
            var response = paymentResponse.Response;
            // A cancelled payment is marked Cancelled whatever the error condition. No amounts or
            // receipts are copied.
            var transactionResponse = new TransactionResponse
            {
                Ids = new TransactionIdentification
                {
                    TransactionId = saleData?.SaleTransactionID?.TransactionID,
                    EFTTransactionId = poiData?.POITransactionID?.TransactionID
                },
                TransactionType = paymentResult != null
                    ? _enumParsingService.GetTransactionType(paymentResult.PaymentType)
                    : TransactionType.Unknown,
                AuthorizationStatus = AuthorizationStatus.Cancelled,
                ResultCode = _enumParsingService.GetResultCode(response.Result, response.ErrorCondition),
                EftMessage = _baseResponseService.HandleResponseErrorCondition(response)
            };
            if (paymentResult?.PaymentInstrumentData?.CardData != null)
            {
                transactionResponse.CardDetails.CardNumber = paymentResult.PaymentInstrumentData.CardData.MaskedPAN;
            }

            return transactionResponse;
        }

        /// <summary>
        /// Maps the tokenization entries of the additional data: "tokenization.shopperReference"
        /// becomes Id and "tokenization.storedPaymentMethodId" becomes Value. Either key being
        /// absent gives an empty string.
        /// </summary>
        internal TokenData GetTokenDataFromAdditionalResponse(Response adyenResponse)
        {
            var additionalResponseDictionary = GetAdditionalDataFromResponse(adyenResponse);
            return new TokenData
            {
                Id = additionalResponseDictionary.TryGetValue("tokenization.shopperReference", out var shopperReference)
                    ? shopperReference
                    : string.Empty,
                Value = additionalResponseDictionary.TryGetValue("tokenization.storedPaymentMethodId",
                    out var storedPaymentMethodId)
                    ? storedPaymentMethodId
                    : string.Empty
            };
        }

        /// <summary>
        /// Returns the additionalData object of AdditionalResponse as a string dictionary. A null
        /// or empty AdditionalResponse, text that is not JSON, or JSON without additionalData all
        /// give an empty dictionary.
        /// </summary>
        internal Dictionary<string, string> GetAdditionalDataFromResponse(Response adyenResponse)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ResponseConstructor.GetAdditionalDataFromResponse()");
            var additionalResponse = adyenResponse.AdditionalResponse;

            if (string.IsNullOrEmpty(additionalResponse))
            {
                return new Dictionary<string, string>();
            }

            //Try to decode base64 encoded string
            try
            {
                // The text may arrive either Base64-encoded or plain. A FormatException means it
                // was not Base64, and the raw text is then parsed as is.
                var base64EncodedBytes = Convert.FromBase64String(adyenResponse.AdditionalResponse);
                additionalResponse = Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (FormatException)
            {
            }


            // Text that is not JSON gives an empty dictionary, as in AddInstalmentDataToResponse.
            JToken additionalDataJson;
            try
            {
                additionalDataJson = JObject.Parse(additionalResponse)["additionalData"];
            }
            catch (Exception)
            {
                return new Dictionary<string, string>();
            }
            if (additionalDataJson == null)
                return new Dictionary<string, string>();

            // Each property of additionalData becomes one entry keyed by its name, for example
            // "tokenization.shopperReference".
            return additionalDataJson.ToObject<Dictionary<string, string>>();
        }

    }
}
