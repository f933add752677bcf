/*
 * Turns the terminal's JSON replies into domain responses. Each Process method deserializes the
 * raw string, wraps a JSON syntax error in an EFTException, and hands the result to a shared
 * mapper. JsonResponseToTransactionResponse chooses by message_type between a finished
 * transaction, a signature prompt, a voice authorization prompt, and an event or error text. Gift
 * card replies and the property list have their own mappers. Amounts arrive as minor-unit strings
 * and are divided by 100, and receipts use a line width and user field read from the static
 * settingsService, which must be assigned first.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Velnemex.Switch.JsonRequest;
using MelveDex.Plugin.Velnemex.Switch.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.Velnemex.Switch.JsonResponse
{
    internal static class ResponseBuilder
    {
        /// <summary>
        /// Shared by every call, and both receipt properties dereference it on each read, so it
        /// must be set before any reply that reaches receipt building.
        /// </summary>
        static public ISettingsService settingsService; 

        static public int ReceiptLineWidth {
            get
            {
                return settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            }
        }

        static public string ReceiptUserField
        {
            get
            {
                return settingsService.GetValueString(SettingType.UserFieldOnReceipt);          
            }
        }

        /// <summary>
        /// Leaves AmountBreakdown as the mapper set it, unlike the refund, void and subscription
        /// variants, which replace a null breakdown with an empty one.
        /// </summary>
        public static TransactionResponse ProcessPaymentResponse(string rawResponse, string transactionId, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(ProcessPaymentResponse));

            JsonTransactionResponse jsonResponse = null;

            try
            {
                jsonResponse = JsonConvert.DeserializeObject<JsonTransactionResponse>(rawResponse);
            }
            catch(JsonReaderException ex)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Could not convert the answer from the device to json");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", ex);
            }

            TransactionResponse response = new TransactionResponse();
            JsonResponseToTransactionResponse(ref response, jsonResponse, transactionId, pluginLogger);
            return response;
        }

        /// <summary>
        /// Parses and maps the same way as a payment, and differs only in guaranteeing a non-null
        /// AmountBreakdown.
        /// </summary>
        public static TransactionResponse ProcessRefundResponse(string rawResponse, string transactionId, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(ProcessRefundResponse));

            JsonTransactionResponse jsonResponse = null;

            try
            {
                jsonResponse = JsonConvert.DeserializeObject<JsonTransactionResponse>(rawResponse);
            }
            catch (JsonReaderException ex)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Could not convert the answer from the device to json");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", ex);
            }

            TransactionResponse response = new TransactionResponse();
            JsonResponseToTransactionResponse(ref response, jsonResponse, transactionId, pluginLogger);

            // The mapper assigns AmountBreakdown only for ok, not_ok and intermediate_response
            // replies, so prompts and events would otherwise leave it unset here.
            if (response.AmountBreakdown == null)
                response.AmountBreakdown = new AmountBreakdown();

            return response;
        }

        /// <summary>
        /// Mapped exactly like a refund reply, including the empty AmountBreakdown default.
        /// </summary>
        public static TransactionResponse ProcessVoidResponse(string rawResponse, string transactionId, CurrencyCode terminalCurrency, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(ProcessVoidResponse));

            JsonTransactionResponse jsonResponse = null;

            try
            {
                jsonResponse = JsonConvert.DeserializeObject<JsonTransactionResponse>(rawResponse);
            }
            catch (JsonReaderException ex)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Could not convert the answer from the device to json");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", ex);
            }

            TransactionResponse response = new TransactionResponse();
            JsonResponseToTransactionResponse(ref response, jsonResponse, transactionId, pluginLogger);

            if (response.AmountBreakdown == null)
                response.AmountBreakdown = new AmountBreakdown();

            return response;
        }

        /// <summary>
        /// Passes an empty transaction id, so TransactionId ends up as the terminal's posref or
        /// empty. There is no try/catch here, so a JsonReaderException reaches the caller as is
        /// rather than as an EFTException.
        /// </summary>
        public static TransactionResponse ProcessLastTransactionResponse(string rawResponse, PluginLogger pluginLogger)
        {
            JsonTransactionResponse jsonResponse = JsonConvert.DeserializeObject<JsonTransactionResponse>(rawResponse);
            TransactionResponse response = new TransactionResponse();
            JsonResponseToTransactionResponse(ref response, jsonResponse, "", pluginLogger);
            return response;
        }


        /// <summary>
        /// After mapping, TransactionType is forced to Subscription, overriding whatever
        /// transaction_type the terminal reported.
        /// </summary>
        public static TransactionResponse ProcessSubscriptionRespone(string rawResponse, string transactionId, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(ProcessPaymentResponse));

            JsonTransactionResponse jsonResponse = null;

            try
            {
                jsonResponse = JsonConvert.DeserializeObject<JsonTransactionResponse>(rawResponse);
            }
            catch (JsonReaderException ex)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Could not convert the answer from the device to json");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", ex);
            }

            TransactionResponse response = new TransactionResponse();
            JsonResponseToTransactionResponse(ref response, jsonResponse, transactionId, pluginLogger);
            response.TransactionType = TransactionType.Subscription;
            if (response.AmountBreakdown == null)
                response.AmountBreakdown = new AmountBreakdown();

            return response;
        }

        /// <summary>
        /// Parses the properties from the payment terminal
        /// </summary>
        /// <param name="rawResponse"></param>
        /// <param name="pluginLogger"></param>
        /// <returns></returns>
        public static Dictionary<EAMProperties, string> ProcessGetPropertiesResponse(string rawResponse, PluginLogger pluginLogger)
        {
           
            Dictionary<EAMProperties, string> result = new Dictionary<EAMProperties, string>();

            try
            {
                // response.data must be present. Only JsonReaderException is translated to
                // EFTException, and other exceptions pass through.
                JsonBaseResponse response = JsonConvert.DeserializeObject<JsonBaseResponse>(rawResponse);
                string value = string.Empty;

                //Create New Output Format: CurrencyCode - required
                response.data.TryGetValue("currency_code",  out value);
                // The currency code text goes through CurrencyCodeService, and that call's result
                // is stored as a string.
                result.Add(EAMProperties.Currency, CurrencyCodeService.Instance.GetCurrencyCode(value).ToString());

                //Create New Output Format: MerchantId - optional
                response.data.TryGetValue("merchant_id", out value);
                // Missing optional keys still get an entry, because TryGetValue resets value to
                // null; a reply without serial, for example, stores SerialNumber as null.
                result.Add(EAMProperties.MerchantId, value);

                //Create New Output Format: Model - optional
                response.data.TryGetValue("model", out value);
                result.Add(EAMProperties.DeviceModel, value);

                //Create New Output Format: SerialNumber - optional
                response.data.TryGetValue("serial", out value);
                result.Add(EAMProperties.SerialNumber, value);

                //Create New Output Format: SoftwareVersionNumber - optional
                response.data.TryGetValue("software_version_name", out value);
                result.Add(EAMProperties.Version, value);

                //Create New Output Format: TerminalId - optional
                response.data.TryGetValue("terminal_id", out value);
                result.Add(EAMProperties.TerminalId, value);

                return result;
            }
            catch (JsonReaderException ex)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Could not convert the answer from the device to json");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", ex);
            }
        }

        public static GiftCardResponse ProcessGiftCardResponse(string rawResponse, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(ProcessGiftCardResponse));
            GiftCardResponse response = new GiftCardResponse();

            JsonTransactionResponse jsonResponse = null; 

            try
            {
                jsonResponse = JsonConvert.DeserializeObject<JsonTransactionResponse>(rawResponse);
            }
            catch (JsonReaderException ex)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Could not convert the answer from the device to json");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", ex);
            }

            JsonResponseToGiftCardResponse(ref response, jsonResponse, pluginLogger);
            return response;
        }

        /// <summary>
        /// Fills response in place according to message_type. Each recognised branch returns early.
        /// Anything else, including a null reply, falls to the tail, which sets AuthorizationStatus
        /// to None and the message to the event text or "Unknown error".
        /// </summary>
        private static void JsonResponseToTransactionResponse(ref TransactionResponse response, JsonTransactionResponse jsonResponse, 
            string transactionId, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(JsonResponseToTransactionResponse));

            string eventText = string.Empty;
            var receiptBuilder = new ReceiptBuilder(pluginLogger)
            {
                LineWidth = ReceiptLineWidth,
                UserFieldOnReceipt = ReceiptUserField
            };

            if(jsonResponse !=null && jsonResponse.message_type != null)
            {
                // ok and not_ok are handled the same way; the outcome is decided by
                // transaction_status, not by message_type.
                if(jsonResponse.message_type.Equals("ok") || jsonResponse.message_type.Equals("not_ok"))
                {
                    // For example, transaction_status "5" gives Declined and an EftMessage of "(5)
                    // " followed by the merchant status text. A missing status gives None and a
                    // leading "() ".
                    response.AuthorizationStatus = GetAuthorizationStatus(GetDictionaryValue(jsonResponse.data, "transaction_status"));
                    response.EftMessage = String.Format("({0}) ", GetDictionaryValue(jsonResponse.data, "transaction_status"));
                    response.EftMessage += GetDictionaryValue(jsonResponse.receipt, "trx_status_merchant");
                    response.Ids.EFTTransactionId = GetDictionaryValue(jsonResponse.data, "retrieval_reference_number");
                    response.VerificationMethod = GetVerificationMethod(GetDictionaryValue(jsonResponse.data, "id_method"));
                    response.TenderType = GetTenderType(GetDictionaryValue(jsonResponse.data, "account_option"), GetDictionaryValue(jsonResponse.data, "transaction_type"));
                    response.TransactionType = GetTransactionType(GetDictionaryValue(jsonResponse.data, "transaction_type"));
                    response.CardDetails.CardNumber = GetDictionaryValue(jsonResponse.data, "pan");
                    response.CardDetails.CardIssuer = GetDictionaryValue(jsonResponse.data, "issuer_card_name");
                    // The terminal's posref takes precedence, and the caller's id is used only
                    // when posref is absent or empty.
                    response.Ids.TransactionId = GetDictionaryValue(jsonResponse.data, "posref");
                    if (string.IsNullOrEmpty(response.Ids.TransactionId))
                        response.Ids.TransactionId = transactionId;

                    // Only an unrecognised status counts as Error. Declined, rejected and
                    // cancelled still give ResultCode.Success, with the outcome carried by
                    // AuthorizationStatus.
                    if (response.AuthorizationStatus == AuthorizationStatus.None)                    
                        response.ResultCode = ResultCode.Error;                    
                    else                    
                        response.ResultCode = ResultCode.Success;                    

                    response.AmountBreakdown = CreateAmountBreakdown(jsonResponse);
                    // Receipts are built last, because the ReceiptService checks receive the
                    // response with status, type and amounts already filled in.
                    response.CustomerReceipt = receiptBuilder.CreateReceipt(ReceiptType.Customer, jsonResponse.receipt, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(response));
                    response.MerchantReceipt = receiptBuilder.CreateReceipt(ReceiptType.Merchant, jsonResponse.receipt, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(response));
                    return;
                }
            }

            if (jsonResponse?.message_type == "intermediate_response")
            {
                response.TransactionType = GetTransactionType(GetDictionaryValue(jsonResponse.data, "transaction_type"));
                // Signature prompt: only the merchant receipt is built here. The Bool verification
                // pairs with CreateSignatureVerificationRequest, which turns the answer into
                // proceed or abort.
                response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                response.ResultCode = ResultCode.SignatureVerificationNeeded;
                response.EftMessage = "Signature Verification Needed";
                response.VerificationInfo = new List<Verification>() 
                { 
                    new Verification() 
                    { 
                        DataType = DataType.Bool, 
                        DisplayText = "Signature needed", 
                        VerificationType = VerificationType.Signature  
                    }
                };
                response.AmountBreakdown = CreateAmountBreakdown(jsonResponse);
                response.MerchantReceipt = receiptBuilder.CreateReceipt(ReceiptType.Merchant, jsonResponse.receipt, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(response));
                return;
            }

            else if (jsonResponse?.message_type == "get_auth_code")
            {
                // Voice authorization prompt: no amounts or receipts are built. A phone number,
                // when present, is appended to the message after "Phone number:".
                response.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                response.ResultCode = ResultCode.VoiceAuthenticationNeeded;
                response.EftMessage = "Voice Authentication Needed";
                response.VerificationInfo = new List<Verification>()
                {
                    new Verification()
                    {
                        DataType = DataType.String,
                        DisplayText = "Voice authentication needed for card",
                        VerificationType = VerificationType.VoiceAuthentication
                    }
                };
                string phoneNumber = GetDictionaryValue(jsonResponse.data, "phone_number");
                if(!string.IsNullOrEmpty(phoneNumber))
                    response.EftMessage += String.Format(" {0}: {1}", "Phone number", phoneNumber);
                return;
            }

            else if (jsonResponse?.message_type == "event")
            {
                // Unlike the other lookups this uses the indexer, so the event_text key must
                // exist; a null or blank text still falls back to "Unknown error" below.
                eventText = jsonResponse.data["event_text"];
            }

            if (string.IsNullOrWhiteSpace(eventText))
            {
                eventText = "Unknown error";
            }

            // This path sets only status and message; ResultCode, ids and amounts keep whatever
            // the new response already held.
            response.AuthorizationStatus = AuthorizationStatus.None;
            response.EftMessage = eventText;
        }

        /// <summary>
        /// Does not check message_type and reads data and receipt directly, so both must be
        /// non-null.
        /// </summary>
        private static void JsonResponseToGiftCardResponse(ref GiftCardResponse response, JsonTransactionResponse jsonResponse, PluginLogger pluginLogger)
        {
            response.GiftCardMessage = String.Format("({0}) ", GetDictionaryValue(jsonResponse.data, "transaction_status"));
            response.GiftCardMessage += GetDictionaryValue(jsonResponse.receipt, "trx_status_merchant");
            // Status 0 and statuses 3 through 8 give Success (0 as Approved, the rest as Unknown).
            // Any other or missing status is Declined, which gives Error.
            response.ProcessResult = GetGiftCardResultCode(GetDictionaryValue(jsonResponse.data, "transaction_status"));

            if (response.ProcessResult == GiftCardResultCode.Declined)            
                response.ResultCode = ResultCode.Error;            
            else            
                response.ResultCode = ResultCode.Success;

            response.TransactionType = GetGiftCardTransactionType(GetDictionaryValue(jsonResponse.data, "transaction_type"));
            response.ProcessId = GetDictionaryValue(jsonResponse.data, "authorization_code");
            response.PWCTransactionId = GetDictionaryValue(jsonResponse.data, "stan");
            response.GiftCardTransactionId = GetDictionaryValue(jsonResponse.data, "retrieval_reference_number");
            response.TenderType = TenderType.GiftCard;
            response.MaskedCardNumber = GetDictionaryValue(jsonResponse.data, "pan");
            response.VerificationMethod = GetGiftCardVerificationMethod(GetDictionaryValue(jsonResponse.data, "id_method"));

            decimal amount = 0;
            string amountString = String.Empty;
            // amount_authorized is in minor units, so "2500" becomes 25.00. An absent key or text
            // that fails to parse leaves 0.
            if (GetDictionaryValue(jsonResponse.data, "amount_authorized", out amountString))
            {
                _ = decimal.TryParse(amountString, out amount);
                amount = amount / 100;
            }
            response.AvailableAmount = amount;
            var receiptBuilder = new ReceiptBuilder(pluginLogger)
            {
                LineWidth = ReceiptLineWidth,
                UserFieldOnReceipt = ReceiptUserField
            };

            // Only the customer receipt is built, never marked mandatory. A failure while building
            // it is logged and does not fail the gift card result.
            try
            {
                response.CustomerReceipt = receiptBuilder.CreateReceipt(ReceiptType.Customer, jsonResponse.receipt, false);
            }
            catch(Exception e)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Error creating customer receipt: e=" + e);
            }
            
        }

        /// <summary>
        /// All five amounts are minor-unit strings divided by 100; for example, amount_other "500"
        /// gives a CashbackAmount of 5.00. Keys that are not present leave their field untouched,
        /// and text that fails to parse becomes 0. jsonResponse.data must be non-null.
        /// </summary>
        private static AmountBreakdown CreateAmountBreakdown(JsonTransactionResponse jsonResponse)
        {
            AmountBreakdown amountBreakdown = new AmountBreakdown();
            string returnValue = string.Empty;
            if (GetDictionaryValue(jsonResponse.data, "amount_authorized", out returnValue))
            {
                decimal amount;
                _ = decimal.TryParse(returnValue, out amount);
                amountBreakdown.TotalAmount = amount / 100;
            }

            if (jsonResponse.data.TryGetValue("amount_other", out returnValue))
            {
                decimal cashbackAmount;
                _ = decimal.TryParse(returnValue, out cashbackAmount);
                amountBreakdown.CashbackAmount = cashbackAmount / 100;
            }

            if (jsonResponse.data.TryGetValue("amount_surcharge", out returnValue))
            {
                decimal surchargeAmount;
                _ = decimal.TryParse(returnValue, out surchargeAmount);
                amountBreakdown.SurchargeAmount = surchargeAmount / 100;
            }

            if (jsonResponse.data.TryGetValue("vat_amount", out returnValue))
            {
                decimal taxAmount;
                _ = decimal.TryParse(returnValue, out taxAmount);
                amountBreakdown.TaxAmount = taxAmount / 100;
            }

            if (jsonResponse.data.TryGetValue("tip_amount", out returnValue))
            {
                decimal tipAmount;
                _ = decimal.TryParse(returnValue, out tipAmount);
                amountBreakdown.TipAmount = tipAmount / 100;
            }
            return amountBreakdown;
        }

        /// <summary>
        /// Codes 6, 7 and 8 all map to Cancelled. Anything else, including null, gives None, which
        /// the mapper turns into ResultCode.Error.
        /// </summary>
        private static AuthorizationStatus GetAuthorizationStatus(string status)
        {
            switch (status)
            {
                case "0":
                    return AuthorizationStatus.Approved;
                case "3":
                    return AuthorizationStatus.UserRejected;
                case "5":
                    return AuthorizationStatus.Declined;
                case "6":
                    return AuthorizationStatus.Cancelled;
                case "7":
                    return AuthorizationStatus.Cancelled;
                case "8":
                    return AuthorizationStatus.Cancelled;
                default:
                    return AuthorizationStatus.None;
            }
        }

        private static GiftCardResultCode GetGiftCardResultCode(string status)
        {
            switch (status)
            {
                case "0":
                    return GiftCardResultCode.Approved;
                case "3":
                    return GiftCardResultCode.Unknown;
                case "5":
                    return GiftCardResultCode.Unknown;
                case "6":
                    return GiftCardResultCode.Unknown;
                case "7":
                    return GiftCardResultCode.Unknown;
                case "8":
                    return GiftCardResultCode.Unknown;
                default:
                    return GiftCardResultCode.Declined;
            }
        }

        /// <summary>
        /// "no_cvm" maps to None, meaning no cardholder verification was done, while unrecognised
        /// or missing values give Unknown.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(string method)
        {
            switch (method)
            {
                case "signature":
                    return EFTVerificationMethod.Signature;
                case "pin_online":
                    return EFTVerificationMethod.OnlinePIN;
                case "pin_offline":
                    return EFTVerificationMethod.OfflinePIN;
                case "pin_offline_and_signature":
                    return EFTVerificationMethod.OfflinePINAndSignature;
                case "pin_online_and_signature":
                    return EFTVerificationMethod.OnlinePINAndSignature;
                case "no_cvm":
                    return EFTVerificationMethod.None;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Every PIN or signature method collapses to Swiped; no_cvm and anything else give
        /// Unknown.
        /// </summary>
        private static GiftCardVerificationMethod GetGiftCardVerificationMethod(string method)
        {
            switch (method)
            {
                case "signature":
                    return GiftCardVerificationMethod.Swiped;
                case "pin_online":
                    return GiftCardVerificationMethod.Swiped;
                case "pin_offline":
                    return GiftCardVerificationMethod.Swiped;
                case "pin_offline_and_signature":
                    return GiftCardVerificationMethod.Swiped;
                case "pin_online_and_signature":
                    return GiftCardVerificationMethod.Swiped;
                case "no_cvm":
                    return GiftCardVerificationMethod.Unknown;
                default:
                    return GiftCardVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// A deposit counts as a gift card tender whatever account_option says. Otherwise "2" is
        /// debit, "3" credit, "8" gift card, and the rest Unknown.
        /// </summary>
        private static TenderType GetTenderType(string tenderType, string transactionType)
        {
            if (transactionType == DataValues.Deposit)
                return TenderType.GiftCard;
            switch (tenderType)
            {
                case "0":
                    return TenderType.Unknown;
                case "2":
                    return TenderType.Debit;
                case "3":
                    return TenderType.Credit;
                case "8":
                    return TenderType.GiftCard;
                default:
                    return TenderType.Unknown;
            }
        }

        /// <summary>
        /// A deposit is reported as Refund here, whereas the gift card mapper keeps it as Deposit.
        /// </summary>
        private static TransactionType GetTransactionType(string transactionType)
        {
            switch (transactionType)
            {
                case DataValues.Purchase:
                    return TransactionType.Purchase;
                case DataValues.Reversal:
                    return TransactionType.Void;
                case DataValues.Refund:
                    return TransactionType.Refund;
                case DataValues.Deposit:
                    return TransactionType.Refund;
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Matches the same DataValues strings that the request side sends, so void_activate comes
        /// back as Deactivate.
        /// </summary>
        private static GiftCardTransactionType GetGiftCardTransactionType(string transactionType)
        {
            switch (transactionType)
            {
                case DataValues.Balance:
                    return GiftCardTransactionType.Inquiry;
                case DataValues.Deposit:
                    return GiftCardTransactionType.Deposit;
                case DataValues.Activate:
                    return GiftCardTransactionType.Activate;
                case DataValues.Deactivate:
                    return GiftCardTransactionType.Deactivate;
                default:
                    return GiftCardTransactionType.Unknown;
            }
        }

        /// <summary>
        /// Overload for callers that need to know whether the key existed. On a miss the out value
        /// ends up null, because TryGetValue overwrites the empty default.
        /// </summary>
        private static bool GetDictionaryValue(Dictionary<string,string> data, string key, out string stringValue)
        {
            stringValue = String.Empty;
            return data.TryGetValue(key, out stringValue);
        }

        /// <summary>
        /// Returns null for a missing key, which sends the callers' switches to their default case.
        /// </summary>
        private static string GetDictionaryValue(Dictionary<string, string> data, string key)
        {
            string stringValue = String.Empty;
            data.TryGetValue(key, out stringValue);
            return stringValue;
        }
    }
}
