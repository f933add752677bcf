/*
 * Builds one TransactionResponse, plus a ReportResponse for reports, from the terminal's tag=value
 * messages and receipt text. ProcessResponse turns a raw message into a dictionary keyed by the
 * Keys tags. It then dispatches on the transaction-type tag to a handler that fills ids, type,
 * status, amounts and card details, and finally recomputes whether each receipt must be printed.
 * Receipts arrive separately through RegisterReceipt or RegisterReceipts. The first currency found
 * by RegisterReceipt is kept and stamped on every amount breakdown built afterwards, so that
 * receipt must be registered before the payment message for the currency to be known. The
 * signature, voice and cashback methods mark the response as waiting for input and add one
 * verification prompt. All state builds up on one instance across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Worldpay.Standard.WorldpayResponse
{
    internal class ResponseConstructor
    {
        /// <summary>
        /// Shares the plugin logger passed to the constructor.
        /// </summary>
        private readonly ReceiptParser receiptParser;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Created once in the constructor. Every Register and Process call then changes this same
        /// object.
        /// </summary>
        public TransactionResponse TransactionResponse { get; set; }
        /// <summary>
        /// Stays null until a message with transaction type "36" or "37" is processed.
        /// </summary>
        public ReportResponse ReportResponse { get; set; }

        /// <summary>
        /// Starts as Unknown and is set by the first receipt registered through RegisterReceipt
        /// whose text yields a currency. After that, later receipts do not overwrite it.
        /// </summary>
        private CurrencyCode currencyCode = CurrencyCode.Unknown;

        public ResponseConstructor(PluginLogger pluginLogger)
        {
            receiptParser = new ReceiptParser(pluginLogger);
            TransactionResponse = new TransactionResponse();
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// The mandatory flag comes from the response as it stands now, and ProcessResponse
        /// recomputes it later. Receipt types other than Customer and Merchant are ignored.
        /// </summary>
        public void RegisterReceipt(ReceiptType receiptType, string rawReceipt)
        {
            if (receiptType.Equals(ReceiptType.Customer))
            {
                TransactionResponse.CustomerReceipt =
                    receiptParser.CreateReceipt(ReceiptType.Customer, rawReceipt,
                        ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(TransactionResponse));
                // Only the first receipt that yields a currency sets it. If a lookup returns
                // Unknown, the next registered receipt gets a turn.
                if (currencyCode.Equals(CurrencyCode.Unknown))
                {
                    currencyCode =
                        receiptParser.GetCurrencyCodeFromReceipt(TransactionResponse
                            .CustomerReceipt);
                }
            }
            else if (receiptType.Equals(ReceiptType.Merchant))
            {
                TransactionResponse.MerchantReceipt =
                    receiptParser.CreateReceipt(ReceiptType.Merchant, rawReceipt,
                        ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(TransactionResponse));
                if (currencyCode.Equals(CurrencyCode.Unknown))
                {
                    currencyCode =
                        receiptParser.GetCurrencyCodeFromReceipt(TransactionResponse
                            .MerchantReceipt);
                }
            }
        }

        /// <summary>
        /// Splits one combined text into both receipts. No currency lookup happens here, so
        /// currencyCode keeps whatever value it already had.
        /// </summary>
        public void RegisterReceipts(string rawReceipt)
        {
            TransactionResponse.MerchantReceipt = receiptParser.CreateReceiptMerchantRecipt(rawReceipt, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(TransactionResponse));
            TransactionResponse.CustomerReceipt = receiptParser.CreateReceiptCustomerRecipt(rawReceipt, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(TransactionResponse));
        }

        /// <summary>
        /// Missing tags read as null. An unlisted or missing transaction type matches no case,
        /// which leaves the response untouched except for the mandatory recompute below.
        /// </summary>
        public void ProcessResponse(string rawResponse)
        {
            Dictionary<string, string> response = Response2Dict(rawResponse);

            switch (GetDictionaryValue(response, Keys.TransactionType))
            {
                // Types "0", "12" and "1" share the payment handler, which tells token creation
                // ("1") and token sale ("12") apart itself.
                case "0":
                    DictToPaymentResponse(response);
                    break;
                case "12":
                    DictToPaymentResponse(response);
                    break;
                case "1":
                    DictToPaymentResponse(response);
                    break;
                case "2":
                    DictToFinalizePreAuthResponse(response);
                    break;
                case "20":
                    DictToRefundResponse(response);
                    break;
                case "13":
                    DictToRefundResponse(response);
                    break;
                case "3":
                    DictToVoidResponse(response);
                    break;
                case "36":
                    ProcessXReportResponse(response);
                    break;
                case "37":
                    ProcessZReportResponse(response);
                    break;
                case "22":
                    DictToLastTransactionResponse(response);
                    break;
            }

            //mandatory test of if customer is still needed
            if (TransactionResponse.CustomerReceipt != null && TransactionResponse.CustomerReceipt.Lines.Count > 1)
            {
                TransactionResponse.CustomerReceipt.Mandatory =
                    ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(TransactionResponse);
            }
            //mandatory test of if merchant is still needed
            if (TransactionResponse.MerchantReceipt != null && TransactionResponse.MerchantReceipt.Lines.Count > 1)
            {
                TransactionResponse.MerchantReceipt.Mandatory =
                    ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(TransactionResponse);
            }
        }

        /// <summary>
        /// Marks a purchase that waits for signature approval. A registered merchant receipt
        /// becomes mandatory to print, presumably so it can be signed. The method expects
        /// VerificationInfo to exist already.
        /// </summary>
        public void ProcessSignatureVerificationResponse()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ProcessSignatureVerificationResponse");
            TransactionResponse.TransactionType = TransactionType.Purchase;
            TransactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
            TransactionResponse.ResultCode = ResultCode.SignatureVerificationNeeded;
            TransactionResponse.EftMessage = "Signature Verification Needed";

            TransactionResponse.VerificationInfo.Add(
                new Verification()
                {
                    DataType = DataType.Bool,
                    DisplayText = TransactionResponse?.EftMessage,
                    VerificationType = VerificationType.Signature
                });

            if (TransactionResponse.MerchantReceipt != null)
            {
                TransactionResponse.MerchantReceipt.Mandatory = true;
            }
        }

        /// <summary>
        /// The terminal's message is appended after a newline. The same combined text becomes both
        /// EftMessage and the prompt, which asks for a string.
        /// </summary>
        public void ProcessVoiceAuthenticationResponse(string message)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ProcessVoiceAuthenticationResponse");
            TransactionResponse.TransactionType = TransactionType.Purchase;
            TransactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
            TransactionResponse.ResultCode = ResultCode.VoiceAuthenticationNeeded;
            TransactionResponse.EftMessage = $"Voice Authentication Needed\n{message}";
            TransactionResponse.VerificationInfo.Add(
                new Verification()
                {
                    DataType = DataType.String,
                    DisplayText = TransactionResponse?.EftMessage,
                    VerificationType = VerificationType.VoiceAuthentication
                });
        }

        /// <summary>
        /// Adds a prompt of type Decimal so the caller can supply the cashback amount.
        /// </summary>
        public void ProcessCashbackConfirmationResponse()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ProcessCashbackConfirmationResponse");

            TransactionResponse.TransactionType = TransactionType.Purchase;
            TransactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
            TransactionResponse.ResultCode = ResultCode.CashBackConfirmationNeeded;
            TransactionResponse.EftMessage = "Cashback Confirmation Needed";
            TransactionResponse.VerificationInfo.Add(
                new Verification()
                {
                    DataType = DataType.Decimal,
                    DisplayText = TransactionResponse?.EftMessage,
                    VerificationType = VerificationType.CashbackAmount
                });
        }
        
        /// <summary>
        /// The transaction type is read from the merchant receipt's SALE or REFUND wording, so a
        /// merchant receipt must be registered before this message arrives.
        /// </summary>
        private void DictToLastTransactionResponse(Dictionary<string, string> response) 
        {  
            TransactionResponse.Ids.TransactionId = GetDictionaryValue(response, Keys.TransactionId);
            TransactionResponse.TransactionType = receiptParser.GetTransactionTypeFromReceipt(TransactionResponse.MerchantReceipt);
        }

        /// <summary>
        /// Fills ids, type, status, amounts, masked card number, expiry and token, then chooses
        /// where the card details come from based on the message type and the resulting transaction
        /// type.
        /// </summary>
        private void DictToPaymentResponse(Dictionary<string, string> response)
        {  
            TransactionResponse.Ids.TransactionId = GetDictionaryValue(response, Keys.TransactionId);
            TransactionResponse.Ids.EFTTransactionId = GetDictionaryValue(response, Keys.EFTTransactionId);
            var transType = GetDictionaryValue(response, Keys.TransactionType);

            // "1" is token creation. "0" and "12" are purchases.
            if (transType == "1") 
            { 
            TransactionResponse.TransactionType = TransactionType.CreateToken;
            }
            else   
            {
                TransactionResponse.TransactionType = TransactionType.Purchase;
            }

            // SetResponseItems may change the type to PreAuth when the status is "20". That is why
            // the PreAuth branch below is tested after this call.
            SetResponseItems(GetDictionaryValue(response, Keys.AuthorizationStatus));
            TransactionResponse.AmountBreakdown = CreateAmountBreakdown(response);

            TransactionResponse.CardDetails.CardNumber = GetDictionaryValue(response, Keys.MaskedCardNumber);
            TransactionResponse.CardDetails.CardExpiryDate = GetDictionaryValue(response, Keys.CardExpiryDate);
            TransactionResponse.Token = GetDictionaryValue(response, Keys.TokenReference);

            // transType cannot be null here, because dispatch only reaches this method for "0",
            // "12" or "1".
            if (transType.Equals("12"))
            {
                // For a token sale, the issuer is the application label and verification is fixed
                // to CNP. The tender type is not set.
                TransactionResponse.CardDetails.CardIssuer = GetDictionaryValue(response, Keys.CardDataElementApplicationLabel);
                TransactionResponse.VerificationMethod = EFTVerificationMethod.CNP;
            }
            else if (TransactionResponse.TransactionType.Equals(TransactionType.PreAuth))
            {
                // For a pre-auth result (status "20"), only the issuer label is set. The
                // verification method and tender type keep their earlier values.
                TransactionResponse.CardDetails.CardIssuer = GetDictionaryValue(response, Keys.CardDataElementApplicationLabel);
            }
            else
            {
                // Otherwise the issuer name and tender type both come from the issuer code through
                // CardType, and the verification method from its own code.
                TransactionResponse.CardDetails.CardIssuer =
                    CardType.GetCardType(GetDictionaryValue(response, Keys.CardIssuerCode));
                TransactionResponse.TenderType =
                    CardType.GetCardTenderType(GetDictionaryValue(response, Keys.CardIssuerCode));
                TransactionResponse.VerificationMethod =
                    CardVerificationMethod.GetVerificationMethod(GetDictionaryValue(response,
                        Keys.CardVerificationMethod));
            }
        }

        /// <summary>
        /// Handles "20" as a refund and "13" as a token refund. Both are fixed to
        /// TransactionType.Refund before the status is applied.
        /// </summary>
        private void DictToRefundResponse(Dictionary<string, string> response)
        {
            TransactionResponse.Ids.TransactionId = GetDictionaryValue(response, Keys.TransactionId);
            TransactionResponse.Ids.EFTTransactionId = GetDictionaryValue(response, Keys.EFTTransactionId);
            TransactionResponse.TransactionType = TransactionType.Refund;

            SetResponseItems(GetDictionaryValue(response, Keys.AuthorizationStatus));
            TransactionResponse.AmountBreakdown = CreateAmountBreakdown(response);

            TransactionResponse.CardDetails.CardNumber = GetDictionaryValue(response, Keys.MaskedCardNumber);
            TransactionResponse.CardDetails.CardExpiryDate = GetDictionaryValue(response, Keys.CardExpiryDate);
            TransactionResponse.Token = GetDictionaryValue(response, Keys.TokenReference);

            // Token refunds ("13") take the issuer from the application label and report CNP.
            // Other refunds decode the issuer code, as payments do.
            if (GetDictionaryValue(response, Keys.TransactionType).Equals("13"))
            {
                TransactionResponse.CardDetails.CardIssuer = GetDictionaryValue(response, Keys.CardDataElementApplicationLabel);
                TransactionResponse.VerificationMethod = EFTVerificationMethod.CNP;
            }
            else
            {
                TransactionResponse.CardDetails.CardIssuer =
                    CardType.GetCardType(GetDictionaryValue(response, Keys.CardIssuerCode));
                TransactionResponse.TenderType =
                    CardType.GetCardTenderType(GetDictionaryValue(response, Keys.CardIssuerCode));
                TransactionResponse.VerificationMethod =
                    CardVerificationMethod.GetVerificationMethod(GetDictionaryValue(response,
                        Keys.CardVerificationMethod));
            }
        }

        /// <summary>
        /// A void sets only ids, type, status and amounts. Card details keep whatever they held
        /// before.
        /// </summary>
        private void DictToVoidResponse(Dictionary<string, string> response)
        {
            TransactionResponse.Ids.TransactionId = GetDictionaryValue(response, Keys.TransactionId);
            TransactionResponse.Ids.EFTTransactionId = GetDictionaryValue(response, Keys.EFTTransactionId);
            TransactionResponse.TransactionType = TransactionType.Void;

            SetResponseItems(GetDictionaryValue(response, Keys.AuthorizationStatus));
            TransactionResponse.AmountBreakdown = CreateAmountBreakdown(response);
        }

        /// <summary>
        /// Handles type "2". Card details come straight from the message, and verification is fixed
        /// to PreAuthCompletion.
        /// </summary>
        private void DictToFinalizePreAuthResponse(Dictionary<string, string> response)
        {
            TransactionResponse.Ids.TransactionId = GetDictionaryValue(response, Keys.TransactionId);
            TransactionResponse.Ids.EFTTransactionId = GetDictionaryValue(response, Keys.EFTTransactionId);
            TransactionResponse.TransactionType = TransactionType.PreAuth;

            SetResponseItems(GetDictionaryValue(response, Keys.AuthorizationStatus));
            TransactionResponse.AmountBreakdown = CreateAmountBreakdown(response);
            TransactionResponse.CardDetails.CardNumber = GetDictionaryValue(response, Keys.MaskedCardNumber);
            TransactionResponse.CardDetails.CardExpiryDate = GetDictionaryValue(response, Keys.CardExpiryDate);
            TransactionResponse.CardDetails.CardIssuer = GetDictionaryValue(response, Keys.CardDataElementApplicationLabel);
            TransactionResponse.VerificationMethod = EFTVerificationMethod.PreAuthCompletion;
        }

        /// <summary>
        /// The report text under tag 48 becomes a non-mandatory XReport receipt in ReportResponse.
        /// TransactionResponse is not changed. A missing tag gives a null text, which the receipt
        /// parser cannot split.
        /// </summary>
        private void ProcessXReportResponse(Dictionary<string, string> response)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ProcessXReportResponse");
            string rawReport = GetDictionaryValue(response, "48");
            Receipt customerreceipt = receiptParser.CreateReceipt(ReceiptType.XReport, rawReport, false);
           
            ReportResponse = new ReportResponse() { Receipt = customerreceipt };
        }

        /// <summary>
        /// Works like the X report but produces a ZReport receipt.
        /// </summary>
        private void ProcessZReportResponse(Dictionary<string, string> response)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ProcessZReportResponse");
            string rawReport = GetDictionaryValue(response, "48");
            Receipt merchantReceipt = receiptParser.CreateReceipt(ReceiptType.ZReport, rawReport, false);
           
            ReportResponse = new ReportResponse()
            {
                Receipt = merchantReceipt
            };
        }

        /// <summary>
        /// Maps the status code onto AuthorizationStatus and ResultCode. "1" to "3" are approved.
        /// "20" is an approved pre-auth and also changes the type. "42" and "44" mean the terminal
        /// is offline. "9" is cancelled with Success. Anything else is declined.
        /// </summary>
        private void SetResponseItems(string AuthStatus)
        {
            if (AuthStatus == "1" || AuthStatus == "2" || AuthStatus == "3")
            {
                TransactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
                TransactionResponse.ResultCode = ResultCode.Success;
            }
            else if (AuthStatus == "20") 
            {
                TransactionResponse.TransactionType = TransactionType.PreAuth;
                TransactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
                TransactionResponse.ResultCode = ResultCode.Success;
            }

            else if (AuthStatus == "42" || AuthStatus == "44")
            {
                TransactionResponse.EftMessage = "Device is not connected or busy";
                TransactionResponse.AuthorizationStatus = AuthorizationStatus.TerminalOffline;
                TransactionResponse.ResultCode = ResultCode.Error;
            }
            else if (AuthStatus == "9")
            {
                TransactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                TransactionResponse.ResultCode = ResultCode.Success;
            }
            else
            {
                // A declined status leaves ResultCode at whatever value it already had.
                TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
            }

            // Runs for every status. For example, "4" gives "Declined Online" and an unlisted "77"
            // gives "77".
            TransactionResponse.EftMessage = GetEFTMessage(AuthStatus);
        }

        /// <summary>
        /// The terminal sends amounts in minor units, so each one is divided by 100. For example,
        /// "38=1250" gives a TotalAmount of 12.50. A missing tag leaves that property at its
        /// default, and a value that will not parse becomes 0.
        /// </summary>
        private AmountBreakdown CreateAmountBreakdown(Dictionary<string, string> resposneDict)
        {
            try
            {
                AmountBreakdown amountBreakdown = new AmountBreakdown();

                var value = string.Empty;
                if (GetDictionaryValue(resposneDict, Keys.TotalAmount, out value))
                {
                    var totalAmount = 0M;
                    decimal.TryParse(value, out totalAmount);
                    amountBreakdown.TotalAmount = totalAmount / 100M;
                }

                if (GetDictionaryValue(resposneDict, Keys.GratuityAmount, out value))
                {
                    var tipAmount = 0M;
                    decimal.TryParse(value, out tipAmount);
                    amountBreakdown.TipAmount = tipAmount / 100M;
                }

                if (GetDictionaryValue(resposneDict, Keys.CashbackAmount, out value))
                {
                    var cashbackAmount = 0M;
                    decimal.TryParse(value, out cashbackAmount);
                    amountBreakdown.CashbackAmount = cashbackAmount / 100M;
                }

                // Uses the currency found by RegisterReceipt, or Unknown if no receipt has
                // supplied one yet.
                amountBreakdown.CurrencyCode = currencyCode;
                return amountBreakdown;
            }
            catch (EngineException e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL,
                    $"Exception in CreateAmountBreakdown ({e.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not parse the response from the terminal", e);
            }
        }

        /// <summary>
        /// Splits the message on '\n' and each non-blank line at '='. Blank lines are skipped. A
        /// duplicate tag, or a line with no '=', throws inside the try. The failure is logged and
        /// that line is dropped, so for a duplicate tag the first value is kept.
        /// </summary>
        private Dictionary<string, string> Response2Dict(string rawResponse)
        {
            Dictionary<string, string> response = new Dictionary<string, string>();
            foreach (string line in rawResponse.Split('\n'))
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    string[] values = line.Split('=');
                    try
                    {
                        // When the value itself contains '=', every piece that differs from the
                        // tag is joined back with '='. For example, "48=A=B" gives the key "48"
                        // and the value "A=B".
                        if (values.Length > 2)
                        {
                            string val = string.Empty;
                            foreach (var v in values)
                            {
                                if (!v.Equals(values[0]))
                                    val += (val.Length > 0 ? "=": string.Empty) + v;
                            }
                            response.Add(values[0],val);
                        }
                        else
                        {
                            response.Add(values[0], values[1]);
                        }
                    }
                    catch
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, $"Could not get pair from \"{line}\" to a dict");
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Returns whether the key exists. TryGetValue overwrites the empty default, so on a miss
        /// stringValue ends up null.
        /// </summary>
        private bool GetDictionaryValue(Dictionary<string, string> data, string key, out string stringValue)
        {
            stringValue = string.Empty;
            return data.TryGetValue(key, out stringValue);
        }

        /// <summary>
        /// Returns null, not an empty string, when the key is absent. Card fields filled through
        /// this method can therefore be null.
        /// </summary>
        private string GetDictionaryValue(Dictionary<string, string> data, string key)
        {
            var value = string.Empty;
            data.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Non-numeric or empty input parses as 0 and reaches the default case, which returns the
        /// input unchanged. Unlisted numbers also echo back their own text.
        /// </summary>
        private string GetEFTMessage(string authorizationCode)
        {
            int.TryParse(authorizationCode, out var code);
            switch (code)
            {
                //Success
                case 1:
                    return "Approved Online";
                case 2:
                    return "Approved Offline";
                case 3:
                    return "Approved Manual (Referral)";
                case 4:
                    return "Declined Online";
                case 5:
                    return "Declined Offline";
                case 9:
                    return "Cancelled";
                case 10:
                    return "Transaction performed (1)";
                case 16:
                    return "Capture Card, declined online";
                case 17:
                    return "Terminal Recovery, Keyed By Merchant Success";
                case 19:
                    return "Transaction Aborted";
                case 20:
                    return "Pre sales completed";
                case 21:
                    return "Pre sales rejected";
                case 22:
                    return "Card number not matched";
                case 23:
                    return "Expiry date not matched";
                case 24:
                    return "Invalid transaction state";
                case 25:
                    return "Transaction not valid for requested operation";
                case 26:
                    return "Invalid PGTR";
                case 27:
                    return "Invalid Merchant";
                case 28:
                    return "Invalid Terminal";
                case 29:
                    return "Merchant status is not valid";
                case 30:
                    return "Invalid card number";
                case 31:
                    return "Expired Card";
                case 32:
                    return "Pre valid card";
                case 33:
                    return "Invalid issue number";
                case 34:
                    return "Invalid card expiry date";
                case 35:
                    return "Invalid start date";
                case 36:
                    return "Card not accepted";
                case 37:
                    return "Transaction not allowed";
                case 38:
                    return "Cash back not allowed";
                case 42:
                    return "Status Busy";
                case 43:
                    return "Status Not Busy";
                case 44:
                    return "Pinpad is not connected";
                case 45:
                    return "Pinpad is connected";
                case 50:
                    return "AVS details required";
                default:
                    return authorizationCode;
            }
        }
    }
}
