/*
 * Turns device REST responses into domain results for the plugin. ProcessEFTResponse handles card
 * transactions: a 200 body is parsed as EFTResponse, and its first result is mapped field by field
 * through the small Get* translators. Any other status is parsed as ErrorResult and passed to
 * HandleError, which throws a typed exception for all but one group of codes. GiftCardResponse
 * does similar mapping for gift card calls but throws on every non-200 status without reading the
 * error codes. EBTValidationResponse builds a prompt response with no device data. Currency and
 * the logger are fixed when the handler is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using Newtonsoft.Json;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard
{
    internal class ResponseHandler
    {
        private readonly int receiptWidth;
        /// <summary>
        /// Resolved once from the CurrencyCode setting and stamped on every EFT response; gift card
        /// responses take their currency from the request instead.
        /// </summary>
        private readonly CurrencyCode currencyCode;
        /// <summary>
        /// The logger owned by the EAManagement passed in, so messages from here go to whatever log
        /// service was set on it.
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Settings are read here, not per response, so a later settings change only affects
        /// handlers created afterwards.
        /// </summary>
        public ResponseHandler(ISettingsService settingsService, EAManagement eam)
        {
            this.receiptWidth = settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            this.currencyCode = CurrencyCodeService.Instance.GetCurrencyCode(settingsService.GetValueString(SettingType.CurrencyCode));
            this._pluginLogger = eam.PluginLogger;
        }
        
        /// <summary>
        /// The request supplies the transaction id and the tender type, and type decides whether
        /// the device's sale flag is consulted. The result is a new TransactionResponse seeded from
        /// the request.
        /// </summary>
        public TransactionResponse ProcessEFTResponse(IRestResponse response, BaseRequest baseRequest, TransactionType type)
        {
            // The raw body is logged before any status check, so failed calls also leave their
            // body in the debug log.
            this._pluginLogger.Log(LoggingLevel.DEBUG, $"Response: {response.Content}");
            
            EFTResponse eftResponse;
            // An empty body, or a body that deserializes to null, is treated as no contact with
            // the device. Otherwise the parsed error codes decide the outcome in HandleError,
            // which either throws or returns a declined or cancelled response.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                if (string.IsNullOrEmpty(response.Content))
                {
                    this._pluginLogger.Log(LoggingLevel.ERROR, $"{response.StatusCode}: {response.ErrorMessage}");
                    throw new EAException(EAException.EAErrorCode.ConnectionInterupted, "Unable to connect to the device");
                }
                
                var errorResult = JsonConvert.DeserializeObject<ErrorResult>(response.Content);
                if(errorResult == null)
                {
                    this._pluginLogger.Log(LoggingLevel.ERROR, $"{response.StatusCode}: {response.ErrorMessage}");
                    throw new EAException(EAException.EAErrorCode.ConnectionInterupted, "Unable to connect to the device");
                }

                return HandleError(errorResult, baseRequest, type);
            }
            
            // Only a 200 reaches this point, and the body must hold at least one result, because
            // Result[0] is read below.
            eftResponse = JsonConvert.DeserializeObject<EFTResponse>(response.Content);
            var lsResponse = new TransactionResponse(baseRequest);
            // Extra results are only logged, never mapped. The try keeps a malformed second entry,
            // such as one with a null Transaction, from failing the whole response.
            if (eftResponse.Result.Count > 1)
            {
                try
                {
                    this._pluginLogger.Log(LoggingLevel.WARNING, $"More then one transaction was recieved [1]. Amount: {eftResponse.Result[1].Amount?.ToString()} invoice: {eftResponse.Result[1].Transaction.Invoice}");
                }
                catch (Exception err)
                {
                    this._pluginLogger.Log(LoggingLevel.WARNING, $"Result[1] is empty: {err.Message}");
                }
            }

            var result = eftResponse.Result[0];
            lsResponse.TransactionType = type;
            // For purchases the sale flag can reclassify the result, for example as a refund or
            // void; other request types keep the type they were sent with.
            if (type == TransactionType.Purchase)
            {
                lsResponse.TransactionType = GetTransactionType(result.Transaction.SaleFlag);
            }

            // Amounts are copied directly from the result, with no string parsing as in the gift
            // card path.
            lsResponse.AmountBreakdown.TotalAmount = result.Amount.Total;
            lsResponse.AmountBreakdown.TaxAmount = result.Amount.Tax;
            lsResponse.AmountBreakdown.TipAmount = result.Amount.Tip;
            lsResponse.AmountBreakdown.CurrencyCode = this.currencyCode;
            lsResponse.CardDetails.CardNumber = result.Card.Number;
            lsResponse.CardDetails.CardIssuer = GetCardType(result.Card.Type);
            lsResponse.Token = result.Card.Token.Value;
            // Entry modes M and Q also set the tender type, so this must run before the EBT check
            // below, which has to override that tender for EBT requests.
            lsResponse = GetVerificationMethod(result.Card.EntryMode, lsResponse);
            // Check the tendertype in the original request 
            if (baseRequest.TenderType == TenderType.EBT)
            {
                lsResponse.TenderType = TenderType.EBT;
            }
            // Approval comes from the response code alone; an unlisted code is reported as
            // TerminalOffline rather than declined.
            lsResponse.AuthorizationStatus = GetAuthStatus(result.Transaction.ResponseCode);
            // The EFT id is the transaction id sent in the request, not a value taken from the
            // device reply.
            lsResponse.Ids.EFTTransactionId = baseRequest.TransactionId;
            // Both receipts come from the same receipt list. If an entry is missing, a one-line
            // "Unable to parse receipt" receipt is returned instead of an exception.
            lsResponse.CustomerReceipt = GetReceipt(result.Receipt, ReceiptType.Customer);
            lsResponse.MerchantReceipt = GetReceipt(result.Receipt, ReceiptType.Merchant);

            return lsResponse;
        }
        
        /// <summary>
        /// Builds, without contacting the device, a Success response in WaitingForInput state that
        /// asks the caller for the EBT type through one String verification prompt.
        /// </summary>
        public TransactionResponse EBTValidationResponse(PurchaseRequest lsRequest)
        {
            var lsResponse = new TransactionResponse(lsRequest)
            {
                AuthorizationStatus = MelveDex.Domain.EFT.AuthorizationStatus.WaitingForInput,
                EftMessage = "Waiting for EBT validation",
                ResultCode = ResultCode.Success,
                TenderType = TenderType.EBT
            };
            var verification = new Verification
            {
                DataType = DataType.String,
                DisplayText = "Verify EBT type: cash, withdrawal or food",
                VerificationType = VerificationType.EBT
            };
            // A new list is assigned, so the response carries exactly this one prompt.
            lsResponse.VerificationInfo = new List<Verification>();
            lsResponse.VerificationInfo.Add(verification);
            return lsResponse;
        }

        /// <summary>
        /// Same first-result rule as ProcessEFTResponse; a non-OK HTTP status throws before the
        /// body is parsed.
        /// </summary>
        public GiftCardResponse GiftCardResponse(IRestResponse giftcardResponse, GiftCardRequest lsRequest, GiftCardTransactionType type)
        {
            // Unlike ProcessEFTResponse, a gift card error body is only logged and never mapped by
            // HandleError. Every non-200 becomes ConnectionInterupted for an empty body, or
            // UnexpectedResultReceived otherwise.
            if (giftcardResponse.StatusCode != HttpStatusCode.OK)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, $"{giftcardResponse.StatusCode}: {giftcardResponse.ErrorMessage} {giftcardResponse.Content}");
                if (string.IsNullOrEmpty(giftcardResponse.Content))
                {
                    throw new EAException(EAException.EAErrorCode.ConnectionInterupted, "Unable to connect to the device");
                }

                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived,
                    "Unexpected result received. See log for more details");
            }

            var gcResponse = JsonConvert.DeserializeObject<GCResponse>(giftcardResponse.Content);
            // As in ProcessEFTResponse, a second result is only logged, and its try keeps a
            // malformed entry from failing the response.
            if (gcResponse.Result.Count > 1)
            {
                try
                {
                    this._pluginLogger.Log(LoggingLevel.WARNING, $"More then one transaction was recieved [1]. Amount: {gcResponse.Result[1].Amount?.ToString()} invoice: {gcResponse.Result[1].Transaction.Invoice}");
                }
                catch (Exception err)
                {
                    this._pluginLogger.Log(LoggingLevel.WARNING, $"Result[1] is empty: {err.Message}");
                }
            }
            var result = gcResponse.Result[0];
            

            var lsResponse = new GiftCardResponse();
            // A null balance yields zero for both amounts and uses the card's deactivation reason
            // as the message. Otherwise both amounts take the same balance value.
            if (result.Card.Balance == null)
            {
                lsResponse.AvailableAmount = 0;
                lsResponse.ApprovedAmount = 0;
                lsResponse.GiftCardMessage = result.Card.DeactivationReason;
            }
            else
            {
                // The balance is converted to its string form and parsed back through
                // AmountService into the amount type these fields hold.
                lsResponse.AvailableAmount = AmountService.ParseAmount(result.Card.Balance.Amount.ToString());
                lsResponse.ApprovedAmount = AmountService.ParseAmount(result.Card.Balance.Amount.ToString());

            }

            lsResponse.TransactionType = type;
            lsResponse.CurrencyCode = lsRequest.AmountBreakdown.CurrencyCode;
            lsResponse.MaskedCardNumber = result.Card.Number;
            // The device's invoice number becomes the gift card transaction id.
            lsResponse.GiftCardTransactionId = result.Transaction.Invoice;
            lsResponse.ProcessResult = GetGiftCardResultCode(result.Transaction.ResponseCode);
            lsResponse.TenderType = TenderType.GiftCard;
            // Gift card entry modes are read separately from card entry modes: here "M" means
            // Swiped.
            lsResponse.VerificationMethod = GetGiftCardVerificationMethod(result.Card.EntryMode);
            return lsResponse;
        }

        /// <summary>
        /// "1" and "2" map to Unknown and "M" to Swiped; any other value, null included, maps to
        /// Keyed.
        /// </summary>
        private GiftCardVerificationMethod GetGiftCardVerificationMethod(string entryMode)
        {
            return entryMode switch
            {
                "1" => GiftCardVerificationMethod.Unknown,
                "2" => GiftCardVerificationMethod.Unknown,
                "M" => GiftCardVerificationMethod.Swiped,
                _ => GiftCardVerificationMethod.Keyed
            };
        }

        /// <summary>
        /// Sets the method on the response passed in and returns that same instance. Only modes M
        /// and Q change the tender type.
        /// </summary>
        private TransactionResponse GetVerificationMethod(string entryMode, TransactionResponse lsResponse)
        {
            switch (entryMode)
            {
                // "1" and "2" both mean offline PIN, as do "C" and "R" both mean contactless
                // below.
                case "1":
                    lsResponse.VerificationMethod = EFTVerificationMethod.OfflinePIN;
                    break;
                case "2":
                    lsResponse.VerificationMethod = EFTVerificationMethod.OfflinePIN;
                    break;
                case "C":
                    lsResponse.VerificationMethod = EFTVerificationMethod.CTL;
                    break;
                case "E":
                    lsResponse.VerificationMethod = EFTVerificationMethod.MagneticStripe;
                    break;
                // Mode M also forces Credit tender, which ProcessEFTResponse later overrides for
                // EBT requests.
                case "M":
                    lsResponse.VerificationMethod = EFTVerificationMethod.CNP;
                    lsResponse.TenderType = TenderType.Credit;
                    break;
                // Mode Q also forces Debit tender.
                case "Q":
                    lsResponse.VerificationMethod = EFTVerificationMethod.OnlinePIN;
                    lsResponse.TenderType = TenderType.Debit;
                    break;
                case "R":
                    lsResponse.VerificationMethod = EFTVerificationMethod.CTL;
                    break;
                // Any unlisted mode, null included, is recorded as OnlinePIN and leaves the tender
                // type untouched.
                default:
                    lsResponse.VerificationMethod = EFTVerificationMethod.OnlinePIN;
                    break;
            }

            return lsResponse;
        }

        /// <summary>
        /// Picks the receipt entry keyed "MerchantText" or "CustomerText" by type and splits its
        /// print text into lines. Each line goes to ReceiptService, which also builds fullString
        /// for the debug log.
        /// </summary>
        private MelveDex.Domain.EFT.Receipt GetReceipt(List<MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects.Receipt> receipt, ReceiptType type)
        {
            var lsReceipt = new MelveDex.Domain.EFT.Receipt(type);
            string fullString = string.Empty;
            try
            {
                var receiptString = string.Empty;
                if (type == ReceiptType.Merchant)
                {
                    // If no entry has the key, FirstOrDefault yields null and reading PrintValue
                    // throws, which lands in the catch below; a null list fails the same way.
                    receiptString = receipt.Where(x => x.Key == "MerchantText").FirstOrDefault().PrintValue;
                }
                if (type == ReceiptType.Customer)
                {
                    receiptString = receipt.Where(x => x.Key == "CustomerText").FirstOrDefault().PrintValue;
                }
                // Only CRLF separates lines, so a lone LF stays inside a line. An empty text gives
                // one empty line.
                var lines = receiptString.Split(new[] {"\r\n"}, StringSplitOptions.None);
                foreach (var line in lines)
                {
                    ReceiptService.CreateLine(line, ref lsReceipt, ref fullString);
                }
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Receipt:\n{fullString}");

                return lsReceipt;
            }
            catch (Exception err)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Unable to parce receipt: {err.Message}");
                
                // Lines already added before the exception stay on the receipt, with this message
                // after them.
                ReceiptService.CreateLine("Unable to parse receipt", ref lsReceipt, ref fullString, true);
                return lsReceipt;
            }
        }

        /// <summary>
        /// Maps the two-letter card type code to a display name. Matching is exact and
        /// case-sensitive, so "vs" or null gives "Unknown".
        /// </summary>
        private string GetCardType(string type)
        {
            switch (type)
            {
                case "AX":
                    return "American Express";
                case "AP":
                    return "Alipay";
                case "BC":
                    return "Backed Card";
                case "CI":
                    return "Citgo";
                case "DB":
                    return "Debit card";
                case "GC":
                    return "Gift Card";
                case "JC":
                    return "JCB";
                case "MC":
                    return "Mastercard";
                case "NS":
                    return "Discover / JCB / Novus";
                case "PL":
                    return "Private Label";
                case "SC":
                    return "Sears Canada";
                case "VS":
                    return "Visa";
                case "WP":
                    return "WeChat Pay";
                case "YC":
                    return "IT’S YOUR CARD";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// "A", "C" and "P" approve; "D", "R", "e" and "f" decline. Matching is case-sensitive, so
        /// "E" or "F" falls to the default. Any unlisted or null code is reported as
        /// TerminalOffline.
        /// </summary>
        private AuthorizationStatus GetAuthStatus(string authCode)
        {
            switch (authCode)
            {
                // Transaction Processed
                case "A":
                case "C":
                    return AuthorizationStatus.Approved;
                case "P":
                    return AuthorizationStatus.Approved;
                case "D":
                case "R":
                case "e":
                case "f":
                    return AuthorizationStatus.Declined;
                default:
                    return AuthorizationStatus.TerminalOffline;
            }
        }

        /// <summary>
        /// Uses the same code table as GetAuthStatus, but an unlisted or null code gives Unknown
        /// instead.
        /// </summary>
        private GiftCardResultCode GetGiftCardResultCode(string responseCode)
        {
            switch (responseCode)
            {
                // Transaction Processed
                case "A":
                case "C":
                    return GiftCardResultCode.Approved;
                case "P":
                    return GiftCardResultCode.Approved;
                case "D":
                case "R":
                case "e":
                case "f":
                    return GiftCardResultCode.Declined;
                default:
                    return GiftCardResultCode.Unknown;
            }
        }

        /// <summary>
        /// Used only for purchase requests. Flag "S" gives Refund, "C" gives Void and "A" gives
        /// FinalizePreAuth; any other flag, null included, keeps Purchase.
        /// </summary>
        private TransactionType GetTransactionType(string type)
        {
            if (type == "S")
            {
                return TransactionType.Refund;
            }

            if (type == "C")
            {
                return TransactionType.Void;
            }

            if (type == "A")
            {
                return TransactionType.FinalizePreAuth;
            }

            return TransactionType.Purchase;
        }

        /// <summary>
        /// Reads the first result's error, logs it, then switches on the primary code's string
        /// form. Every branch throws except primary codes 9601, 9551 and 9501 with a secondary code
        /// other than 20, which return an error-coded response.
        /// </summary>
        public TransactionResponse HandleError(ErrorResult errorResult, BaseRequest request, TransactionType type)
        {
            var error = errorResult.Result.FirstOrDefault()?.Error;
            TransactionResponse lsResponse = null;

            // For primary 9862 and secondary 3 this logs "ErrorCode: 9862-3 " followed by the
            // short text, " - " and the long text.
            var errorCode = $"ErrorCode: {error.PrimaryCode}-{error.SecondaryCode} {error.ShortText} - {error.LongText}";
            _pluginLogger.Log(LoggingLevel.ERROR, errorCode);

            // The case labels are strings because the match is on ToString(), not on the numeric
            // code.
            switch (error.PrimaryCode.ToString())
            {
                // Total Amount inccorrect
                case "9838":
                    // 9838 becomes an argument exception naming TotalAmount, so the caller can
                    // tell which field was rejected.
                    throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError,
                        ParamName.TotalAmount, "Total amount can not be higher than $999,999.99");
                // Request Parameter invalid - number format
                case "9824":
                case "9036":
                case "9553":
                case "9819":
                case "9846":
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, 
                        $"Request parameter invalid. See log for more details");
                // PAN mismatch
                case "9180":
                    throw new EFTException(EFTException.EFTErrorCode.CardError, "PAN mismatch, use another card.");
                // Wait for customer to swipe
                case "9270":
                    throw new EFTException(EFTException.EFTErrorCode.CardError, "Wait for customer to swipe their card");
                // Transaction failed - original root cause unknown
                case "9402":
                case "9842":
                case "9820":
                    throw new EFTException(EFTException.EFTErrorCode.CardError, $"Card failed. See log for more details");
                // Number does not match
                case "9836":
                    throw new EFTException(EFTException.EFTErrorCode.CardError, $"Card mismatch. See log for more details");
                // Card has expired || invalid expiration month
                case "9837":
                    throw new EFTException(EFTException.EFTErrorCode.CardError, $"Card is expired or expiration date invalid");
                // Credit return with debit card
                case "9401":
                    throw new EFTException(EFTException.EFTErrorCode.NotSupported, 
                        $"Credit returns cannot be processed for debit cards.");
                // Not supported Debit transaction
                case "9861":
                    throw new EFTException(EFTException.EFTErrorCode.NotSupported, 
                        $"Invalid operation. See log for more details");
                // Transaction not found
                case "9815":
                    throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
                // Unable to read card
                case "9601":
                case "9551":
                case "9501":
                {
                    // Secondary code 20 on any of these three primary codes is thrown as
                    // CardReaderFailure, even for 9551.
                    if (error.SecondaryCode == 20)
                    {
                        throw new EAException(EAException.EAErrorCode.CardReaderFailure,
                            "Terminal was unable to read card, check card reader");
                    }

                    // For example, 9551 with secondary 0 gives Cancelled, while 9501 or 9601 with
                    // secondary 0 gives Declined.
                    var cancelled = error.PrimaryCode.ToString() == "9551"
                        ? MelveDex.Domain.EFT.AuthorizationStatus.Cancelled
                        : MelveDex.Domain.EFT.AuthorizationStatus.Declined;

                    // Amounts and the transaction id are copied from the request, and the device's
                    // long text becomes the message. ResultCode is Error even though nothing is
                    // thrown.
                    lsResponse = new TransactionResponse();
                    lsResponse.AmountBreakdown = request.AmountBreakdown;
                    lsResponse.Ids.TransactionId = request.TransactionId;
                    lsResponse.AuthorizationStatus = cancelled;
                    lsResponse.EftMessage = error.LongText;
                    lsResponse.ResultCode = ResultCode.Error;
                    lsResponse.TransactionType = type;
                    break;
                }
                // Transaction to host failed
                case "9957":
                case "2011":
                case "1001":
                case "91XX":
                      // All four host-failure codes share this exception and message; the log
                      // entry above keeps the exact code.
                      throw new EAException(EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal, 
                            "Could not connect to host. See log for more details");
                // Read timeout || Read timed out || Read after 60 sec || No reply from terminal within 60 seconds
                case "4003":
                case "9020":
                case "9023":
                case "9018":
                case "9012":
                case "9951":
                case "9960":
                case "9961":
                    // Every timeout code maps to ConnectionTimeout with one generic message, so
                    // the log is the only place the specific code appears.
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout,
                                    "Connection timeout occurred. See log for more details");
                // Terminal not configured
                case "9070":
                case "9076":
                case "9803":
                    throw new EAException(EAException.EAErrorCode.ConfigurationError,
                        "Terminal configuration invalid. See log for more details");
                // Check SecondaryCode: token issues
                case "9862":
                    // Token problems are told apart by secondary codes 2 to 5; any other secondary
                    // code gets the general configuration message.
                    switch (error.SecondaryCode)
                    {
                        case 2:
                                    throw new EAException(EAException.EAErrorCode.ConfigurationError,
                                        "Access token not found, check terminal connection settings");
                        case 3:
                            throw new EAException(EAException.EAErrorCode.ConfigurationError,
                                "Merchant auth token is not valid");
                        case 4:
                            throw new EAException(EAException.EAErrorCode.ConfigurationError,
                                "Merchant auth token has already been used");
                        case 5:
                            throw new EAException(EAException.EAErrorCode.ConfigurationError,
                                "Merchant auth token is expired");
                        default:
                            throw new EAException(EAException.EAErrorCode.ConfigurationError,
                                "Terminal configuration invalid. See log for more details");
                    }
                // Card not supported
                case "9179":
                case "9271":
                    // 9179 and 9271 produce the same exception and message as the default branch.
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, 
                        "Unexpected result received. See log for more details");
                default:
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, 
                        "Unexpected result received. See log for more details");
            }

            // Reached only from the card-read branch above, since every other branch throws.
            _pluginLogger.Log(LoggingLevel.DEBUG, $"TransactionResponse: {lsResponse}");
            return lsResponse;
        }
    }
}
