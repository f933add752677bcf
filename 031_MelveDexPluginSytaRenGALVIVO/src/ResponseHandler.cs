/*
 * Maps a terminal ResultResponse into the domain TransactionResponse, filling ids, card details,
 * amount, status, verification method and type. It then builds merchant and customer receipts
 * through ReceiptHandler and logs both at DEBUG level. A null response produces an Error result
 * with only the request-derived fields. GetVerificationMethod is internal because ReceiptHandler
 * calls it for the receipt line.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.SytaRen.GALVIVO.Responses;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal class ResponseHandler : IResponseHandler
    {
        private readonly IPluginLogger _pluginLogger;
        internal ResponseHandler(IPluginLogger pluginLogger) {
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Starts from a TransactionResponse seeded from the caller's request, then overlays
        /// terminal values, replacing null strings with empty ones.
        /// </summary>
        public TransactionResponse ProcessTransactionResponse(ResultResponse? response, BaseRequest lsRequest, ISettingsService settingsService)
        {
            var transactionResponse = new TransactionResponse(lsRequest);
            // Without a terminal answer there is nothing to map, so the caller gets an Error
            // result with no receipts.
            if (response == null) {
                transactionResponse.ResultCode = ResultCode.Error;
                return transactionResponse;
            }

            // Keeps the caller's own transaction id, stored separately from the terminal's EFT id
            // that later voids and completions refer to.
            transactionResponse.Ids.TransactionId = lsRequest.TransactionId ?? string.Empty;
            transactionResponse.Ids.EFTTransactionId = response.TransactionId ?? string.Empty;
            transactionResponse.Ids.AuthCode = response.AuthCode ?? string.Empty;
            transactionResponse.Ids.TransactionDateTime = response.DateTimeTerminal ?? string.Empty;
            transactionResponse.Ids.MerchantOrderId = response.InvoiceNumber ?? string.Empty;
            transactionResponse.CardDetails.CardNumber = response.Pan ?? string.Empty;
            transactionResponse.CardDetails.CardExpiryDate = response.Expiration ?? string.Empty;
            transactionResponse.CardDetails.CardIssuer = response.Conto ?? string.Empty;
            // Only the exact, case-sensitive code "OK" counts as approved; any other code, or
            // null, is Declined.
            transactionResponse.AuthorizationStatus = GetAuthStatus(response?.ResponseCode);
            // Minor units back to major: an Amount of 1250 becomes 12.5.
            transactionResponse.AmountBreakdown.TotalAmount = Convert.ToDecimal(response.Amount) / 100;
            transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(Convert.ToString(response.Currency));
            transactionResponse.EftMessage = response.ResponseMessage ?? string.Empty;
            transactionResponse.VerificationMethod = GetVerificationMethod(response?.CvmTypeList);
            transactionResponse.TransactionType = GetTransactionType(response.TransactionType);
            // A new ReceiptHandler is created per response; it holds no state between calls.
            IReceiptHandler _receiptHandler = new ReceiptHandler();

            // Both copies use the same line width setting; only the copy label differs between
            // them.
            transactionResponse.MerchantReceipt = _receiptHandler.GetReceipt(response, ReceiptType.Merchant, settingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.ReceiptLineWidth));
            transactionResponse.CustomerReceipt = _receiptHandler.GetReceipt(response, ReceiptType.Customer, settingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.ReceiptLineWidth));

            // The customer receipt is logged first, then the merchant receipt, each starting on a
            // new line.
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, "\n" + transactionResponse.CustomerReceipt.GetReceiptText());
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, "\n" + transactionResponse.MerchantReceipt.GetReceiptText());


            return transactionResponse;
        }

        /// <summary>
        /// The input is ignored; callers get a TransactionResponse with its default values.
        /// </summary>
        public TransactionResponse ProcessGetLastTransactionResponse(object response)
        {
            var transactionResponse = new TransactionResponse();

            return transactionResponse;
        }

        

        /// <summary>
        /// Checks run in a fixed priority, not list order. NO overrides everything; [SIGNATURE,
        /// PIN_ONLINE] yields OnlinePIN because PIN_ONLINE is tested first. An empty or null list,
        /// or one with no known entry, gives None.
        /// </summary>
        internal EFTVerificationMethod GetVerificationMethod(List<CvmTypeList>? cvmTypeList)
        {
            if (cvmTypeList == null || cvmTypeList.Count == 0) return EFTVerificationMethod.None;           
            if (cvmTypeList.Contains(CvmTypeList.NO)) return EFTVerificationMethod.None;            
            if (cvmTypeList.Contains(CvmTypeList.PIN_ONLINE)) return EFTVerificationMethod.OnlinePIN;            
            if (cvmTypeList.Contains(CvmTypeList.SIGNATURE)) return EFTVerificationMethod.Signature;           
            if (cvmTypeList.Contains(CvmTypeList.PIN_OFFLINE)) return EFTVerificationMethod.OfflinePIN;            
            if (cvmTypeList.Contains(CvmTypeList.CUSTOMER_DEVICE)) return EFTVerificationMethod.Mobile; 
            return EFTVerificationMethod.None;
        }

        /// <summary>
        /// Online, offline and MOTO sales all map to Purchase, and both return types map to Refund.
        /// Null and any unlisted string fall through to Unknown.
        /// </summary>
        private static TransactionType GetTransactionType(string? transType)
        {
            return transType switch {
                "SALE_ONLINE" => TransactionType.Purchase,
                "SALE_OFFLINE" => TransactionType.Purchase,
                "PREAUTHORIZATION" => TransactionType.PreAuth,
                "PREAUTHORIZATION_COMPLETION" => TransactionType.FinalizePreAuth,
                "PREAUTHORIZATION_INCREMENT" => TransactionType.UpdatePreAuth,
                "RETURN_ONLINE" => TransactionType.Refund,
                "RETURN_OFFLINE" => TransactionType.Refund,
                "MOTO_SALE" => TransactionType.Purchase,
                "UNDEFINED" => TransactionType.Unknown,
                _ => TransactionType.Unknown
            };
        }

        /// <summary>
        /// A null code fails the comparison and is treated as Declined.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(string? responseCode)
        {
            if (responseCode == "OK")
            {
                return AuthorizationStatus.Approved;
            }
            return AuthorizationStatus.Declined;
        }
    }
}
