/*
 * Turns raw Linkly replies into the domain's TransactionResponse and ReportResponse objects. A
 * transaction reply is first checked for the bare "401" string, then deserialized with Json.NET.
 * Its fields are mapped one by one through small private lookups for authorization status,
 * verification method, tender type, transaction type and currency. Cent amounts become decimals
 * via ConvertCentsToAmount and AmountService.ParseAmount. Both public methods log any exception
 * through the given PluginLogger and rethrow it as an EFTException with UnableToProcessResponse,
 * keeping the original as the inner exception.
 */
using System;
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Linkly.Cloud.Model.Response;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Linkly.Cloud.Model.Response
{
    class ResponseConstructor
    {
        public TransactionResponse TransResponseToTransactionResponse(string rawResponse, BaseRequest request, 
            PluginLogger pluginLogger)
        {
            try
            {
                // returns unauthorized from server
                if (rawResponse == "401")
                {
                    // The bare string "401" is not JSON, so it is handled before deserializing and
                    // becomes an error response built from the request.
                    return ProcessErrorResponse(rawResponse, request, pluginLogger);
                }

                var transResponse = JsonConvert.DeserializeObject<LinklyTransResponse>(rawResponse);

                var transactionResponse = new TransactionResponse(request);

                // Falls back to the request's id when the reply has no usable TxnRef; see
                // GetTransactionId.
                transactionResponse.Ids.TransactionId = GetTransactionId(transResponse, request);
                transactionResponse.Ids.EFTTransactionId = transResponse.Response.RRN;

                transactionResponse.Ids.TransactionDateTime = transResponse.Response.Date;
                var linklyAdditionalIds = new LinklyAdditionalIds
                {
                    Stan = transResponse.Response.Stan.ToString(),
                    Caid = transResponse.Response.Caid.ToString(),
                    Catid = transResponse.Response.Catid.ToString()
                };
                // Stan, Caid and Catid are packed into one JSON string so they fit the single
                // AdditionalId field.
                transactionResponse.Ids.AdditionalId = JsonConvert.SerializeObject(linklyAdditionalIds);

                transactionResponse.CardDetails.CardNumber = transResponse.Response.Pan.Trim();
                transactionResponse.CardDetails.CardExpiryDate = transResponse.Response.DateExpiry;
                // ResponseCode feeds both the status lookup and EftMessage. For example, code "00"
                // with text "APPROVED" gives Approved and the message "00 APPROVED".
                transactionResponse.AuthorizationStatus = GetAuthorizationStatus(transResponse.Response.ResponseCode);
                transactionResponse.EftMessage = transResponse.Response.ResponseCode + " " + transResponse.Response.ResponseText.Trim();
                transactionResponse.VerificationMethod = GetVerificationMethod(transResponse.Response.TxnFlags.CardEntry);
                // ResultCode follows the Success flag alone, independent of the status mapped from
                // ResponseCode.
                transactionResponse.ResultCode = transResponse.Response.Success ? ResultCode.Success : ResultCode.Error;
                transactionResponse.Ids.BatchNumber = transResponse.Response.DateSettlement;
                transactionResponse.CardDetails.CardIssuer = transResponse.Response.CardType.Trim();

                transactionResponse.AmountBreakdown = new AmountBreakdown();
                // The total adds purchase, tip, cash and surcharge. For example, 2000, 300, 500
                // and 50 cents give 20 + 3 + 5 + 0.5 = 28.5, while the lines below also keep cash,
                // tip and surcharge separately.
                transactionResponse.AmountBreakdown.TotalAmount = AmountService.ParseAmount(ConvertCentsToAmount(transResponse.Response.AmtPurchase)) +
                                                                  AmountService.ParseAmount(ConvertCentsToAmount(transResponse.Response.AmtTip)) +
                                                                  AmountService.ParseAmount(ConvertCentsToAmount(transResponse.Response.AmtCash)) +
                                                                  AmountService.ParseAmount(ConvertCentsToAmount(transResponse.Response.PurchaseAnalysisData.SUR));
                transactionResponse.AmountBreakdown.CashbackAmount = AmountService.ParseAmount(ConvertCentsToAmount(transResponse.Response.AmtCash));
                transactionResponse.AmountBreakdown.TipAmount = AmountService.ParseAmount(ConvertCentsToAmount(transResponse.Response.AmtTip));
                transactionResponse.AmountBreakdown.SurchargeAmount = AmountService.ParseAmount(ConvertCentsToAmount(transResponse.Response.PurchaseAnalysisData.SUR));
                // TenderType is Unknown when CardType is null; otherwise it is looked up from
                // CardName.
                transactionResponse.TenderType = transResponse.Response.CardType == null ?
                    TenderType.Unknown : GetCardType(transResponse.Response.CardName);
                transactionResponse.TransactionType = GetTransactionType(transResponse.Response.TxnType);
                // A Currency of "0" takes priority over CurrencyCode; see GetCurrencyCode.
                transactionResponse.AmountBreakdown.CurrencyCode = GetCurrencyCode(transResponse.Response.TxnFlags.Currency,
                    transResponse.Response.TxnFlags.CurrencyCode);

                // Receipts are optional, and without them this method sets neither receipt
                // property.
                if (transResponse.Response.Receipts != null)
                {
                    var receiptsList = new List<Receipt>();
                    foreach (var receipt in transResponse.Response.Receipts)
                    {
                        var newReceipt = new Receipt();
                        // Types other than "C" and "M" leave ReceiptType at the Receipt default.
                        // The second loop then assigns such a receipt only if that default equals
                        // Customer or Merchant.
                        if (receipt.Type == "C")
                        {
                            newReceipt.ReceiptType = ReceiptType.Customer;
                        }
                        else if (receipt.Type == "M")
                        {
                            newReceipt.ReceiptType = ReceiptType.Merchant;
                        }

                        newReceipt.Lines = new List<ReceiptLine>();
                        foreach (var line in receipt.ReceiptText)
                        {
                            var newReceiptLine = new ReceiptLine {Line = line};
                            newReceipt.Lines.Add(newReceiptLine);
                        }
                        receiptsList.Add(newReceipt);
                    }

                    // Later receipts overwrite earlier ones, so if there are two customer
                    // receipts, the last one is kept.
                    foreach (var receipt in receiptsList)
                    {
                        if (receipt.ReceiptType == ReceiptType.Customer)
                        {
                            transactionResponse.CustomerReceipt = receipt;
                        }
                        else if (receipt.ReceiptType == ReceiptType.Merchant)
                        {
                            transactionResponse.MerchantReceipt = receipt;
                        }
                    }
                }

                return transactionResponse;
            }
            catch (Exception e)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "TransResponseToTransactionResponse exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse,
                    "Could not parse the response from the terminal", e);
            }
        }

        /// <summary>
        /// A null TxnRef falls back to the request id, or to an empty string when there is no
        /// request. A TxnRef that is empty after trimming also falls back to the request id.
        /// Otherwise the trimmed value is used, so " AB12 " gives "AB12".
        /// </summary>
        private string GetTransactionId(LinklyTransResponse transResponse, BaseRequest request)
        {
            // value will be null if not sent
            // example timeout response doesn't have TxnRef
            if (transResponse.Response.TxnRef == null)
            {
                // Strange request could be null when printing reports
                if (request == null )
                    return string.Empty;

                return request.TransactionId;
            }

            // value can be present but empty
            var txnRef = transResponse.Response.TxnRef.Trim();

            if (string.IsNullOrEmpty(txnRef))
                return request.TransactionId;

            return txnRef;
        }

        /// <summary>
        /// Builds a minimal error response from the request alone: its transaction id and tender
        /// type, TerminalOffline status and an Error result. The retry message is added only for
        /// "401".
        /// </summary>
        private TransactionResponse ProcessErrorResponse(string errorCode, BaseRequest request,
            PluginLogger pluginLogger)
        {
            try
            {
                var transactionResponse = new TransactionResponse(request)
                {
                    Ids =
                    {
                        TransactionId = request.TransactionId
                    },
                    AuthorizationStatus = AuthorizationStatus.TerminalOffline,
                    ResultCode = ResultCode.Error,
                    TenderType = request.TenderType
                };

                if (errorCode == "401")
                {
                    transactionResponse.EftMessage = "Unauthorized. Please try again.";
                }

                return transactionResponse;
            }
            catch (Exception e)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "ProcessErrorResponse exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse,
                    "Could not parse the response from the terminal", e);
            }
        }
        public ReportResponse SettlementResponseToReportResponse(string rawResponse, ReceiptType type, 
            PluginLogger pluginLogger)
        {
            try
            {
                var settlementResponse = JsonConvert.DeserializeObject<SettlementResponse>(rawResponse);

                // This throw sits inside the try, so the catch below logs again and rewraps it as
                // UnableToProcessResponse, with the RequestArgumentError exception as the inner
                // exception.
                if (!settlementResponse.Response.Success)
                {
                    pluginLogger.Log(LoggingLevel.ERROR, $"Could not complete {type}: {settlementResponse.Response.ResponseText}");
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, $"Could not complete {type}");
                }

                var additionalInfo = string.Empty;
                var settlementReceipt = new Receipt(type);
                // SettlementData is handed to ReceiptService.CreateLine with the receipt and
                // additionalInfo passed by ref. Only the receipt goes into the ReportResponse.
                ReceiptService.CreateLine(settlementResponse.Response.SettlementData, ref settlementReceipt,
                    ref additionalInfo);

                var reportResponse = new ReportResponse
                {
                    Receipt = settlementReceipt
                };

                return reportResponse;
            }
            catch (Exception e)
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"Failed to process settlement response: {e}");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse,
                    "Could not parse the response from the terminal", e);
            }
        }

        private AuthorizationStatus GetAuthorizationStatus(string responseCode)
        {
            // Only these five codes are mapped; any other code, including null, gives None.
            switch (responseCode)
            {
                case "00":
                case "08":
                    return AuthorizationStatus.Approved;
                case "PF":
                    return AuthorizationStatus.Pending;
                case "TM":
                    return AuthorizationStatus.Declined;
                case "30":
                    return AuthorizationStatus.TerminalOffline;
                default:
                    return AuthorizationStatus.None;
            }

        }

        private EFTVerificationMethod GetVerificationMethod(string cardEntry)
        {
            // Only a CardEntry of "0" maps to None; every other value, including null, gives
            // Unknown.
            if (cardEntry == "0")
            {
                return EFTVerificationMethod.None;
            }

            return EFTVerificationMethod.Unknown;
        }

        // Linkly receives amount in cents
        private string ConvertCentsToAmount(int cents)
        {
            // Example: 1050 cents becomes the string "10.5", which AmountService.ParseAmount then
            // reads.
            return ((double) cents / 100).ToString();
        }

        private TenderType GetCardType(string cardName)
        {
            // Codes are compared after trimming: "00" and "12" give Unknown, "01" gives Cash, and
            // any other text gives Credit.
            switch (cardName.Trim())
            {
                case "00":
                    return TenderType.Unknown;
                case "01":
                    return TenderType.Cash;
                case "12":
                    return TenderType.Unknown;
                default:
                    return TenderType.Credit;
            }
        }

        private TransactionType GetTransactionType(string txnName)
        {
            // Only "P" and "R" are recognised; any other value, including null, falls through to
            // Unknown.
            switch (txnName)
            {
                case "P":
                    return TransactionType.Purchase;
                case "R":
                    return TransactionType.Refund;
            }

            return TransactionType.Unknown;
        }


        private CurrencyCode GetCurrencyCode(string respCurrency, string respCurrencyCode)
        {
            // refer to API as to why 0 is considered the Australian Dollar
            if (respCurrency == "0")
            {
                return CurrencyCode.AUD;
            }

            // Compares the reply's code against each enum member's name, case-sensitively, so
            // "AUD" returns CurrencyCode.AUD. A null or unmatched code gives Unknown.
            var listOfCurrencyCodes = (CurrencyCode[])Enum.GetValues(typeof(CurrencyCode));
            foreach (var currencyCode in listOfCurrencyCodes)
            {
                if (respCurrencyCode == currencyCode.ToString())
                {
                    return currencyCode;
                }
            }

            return CurrencyCode.Unknown;
        }
    }
}
