/*
 * Turns terminal server replies into MelveDex domain objects. A ping reply becomes a status code
 * string. A TransactionDetails becomes a TransactionResponse or a ReportResponse. Amounts arrive
 * in minor units and are divided by 100. Text codes for type, authorisation, tender and card entry
 * are mapped to domain enums, with Unknown or None as the fallback. Receipt text is split into
 * lines sized to the ReceiptLineWidth setting. ProcessResponse also reads the stored last service
 * name into AdditionalId, so CreateGetTransactionRequest can target the same service later.
 */
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.MELVITO.Responses;
using TransactionDetails = MelveDex.Plugin.MELVITO.Responses.TransactionDetails;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.MELVITO
{
    internal class ResponseHandler
    {      
        /// <summary>
        /// Process ping response
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static string ProcessPingResponse(Ping response)
        {
            // "0" is the default. Any reply that is neither paired-and-idle nor busy is reported
            // to the ping caller as needing pairing.
            var pingResponse = "0";
            if (response == null)
            {
                // null tells the ping caller that no reply could be parsed, and the caller turns
                // it into an EFTException.
                return null;
            }

            // Check terminal status is paired & terminal flow is idle 
            if (response.status == "PairedConnected" && response.flow == "Idle")
            {
                // Both conditions must hold. A paired terminal whose flow is something other than
                // Idle, Busy or Transaction falls through to "0".
                pingResponse = "1";
            }
            // Check terminal / payment flow busy 
            else if (response.flow == "Busy" || response.flow == "Transaction")
            {
                // Busy is decided by flow alone, whatever the pairing status.
                pingResponse = "2";
            }
            return pingResponse;
        }


        /// <summary>
        /// Process Transaction Response
        /// </summary>
        /// <param name="details"></param>
        /// <param name="baseRequest"></param>
        /// <param name="settingsService"></param>
        /// <param name="keyValueStoreService"></param>
        /// <returns></returns>
        public static TransactionResponse ProcessResponse(TransactionDetails details, BaseRequest baseRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            var transactionDetails = details;
            var transactionResponse = new Domain.EFT.TransactionResponse(baseRequest);
            var userResponse = new Dictionary<string, bool>();

            // ResultCode reflects only the success flag. Approval or decline is worked out
            // separately from host_response_code further down.
            transactionResponse.ResultCode = GetResultCode(transactionDetails.Response.success);

            // The cast to decimal happens before the division, so cents are kept. For example, 150
            // becomes 1.50.
            transactionResponse.AmountBreakdown.TipAmount = (decimal)transactionDetails.Response.tip_amount / 100;
            transactionResponse.AmountBreakdown.SurchargeAmount = (decimal)transactionDetails.Response.surcharge_amount / 100;
            // A null currency is replaced with an empty string before the lookup.
            transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(transactionDetails.Response.currency ?? string.Empty);
            transactionResponse.Ids.TransactionId = transactionDetails.Response.pos_ref_Id;
            transactionResponse.Ids.EFTTransactionId = transactionDetails.Response.pos_ref_Id;

            // The timestamp is the local time when this response is processed, not a time taken
            // from the server reply.
            transactionResponse.Ids.TransactionDateTime = DateTime.Now.ToString("yyyyMMddHHmmss");

            transactionResponse.CardDetails.CardNumber = transactionDetails.Response.masked_pan;
            transactionResponse.CardDetails.CardIssuer = transactionDetails.Response.scheme_name ;

            transactionResponse.TransactionType = GetTransactionType(transactionDetails.Response.transaction_type ?? string.Empty);

            //To check if total amount is purchase amount or refund amount
            decimal totalAmt;

            totalAmt = default(decimal);
            // Only "REFUND" reads refund_amount. Purchase, MOTO and any other type read
            // purchase_amount.
            if (transactionDetails.Response.transaction_type == "REFUND")  
            {
                totalAmt = (decimal)(transactionDetails.Response.refund_amount) / 100;
            }
            else
            {
                totalAmt = (decimal)(transactionDetails.Response.purchase_amount) / 100;
            }
            transactionResponse.AmountBreakdown.TotalAmount = totalAmt;
            // The dictionary gets entries only when the user overrode the result. GetAuthStatus
            // uses its count to decide whether to replace the host code.
            if (transactionDetails.Response.userOverride){

                userResponse["success"] = transactionDetails.Response.success;
                userResponse["userOverride"] = transactionDetails.Response.userOverride;

                if (transactionDetails.Response.success)
                {
                    transactionResponse.EftMessage = "Manually approved";
                }
                else
                {
                    transactionResponse.EftMessage = "Manually declined";
                }
            }

            // Null codes are passed on as empty strings, which the switch maps to None.
            transactionResponse.AuthorizationStatus = GetAuthStatus(transactionDetails.Response.host_response_code ?? string.Empty, userResponse);
            transactionResponse.TenderType = GetTenderType(transactionDetails.Response.account_type ?? string.Empty);
            transactionResponse.VerificationMethod = GetVerificationMethod(transactionDetails.Response.card_entry ?? string.Empty);
            //To determine if a payment or refund was made during GetLastTransaction
            transactionResponse.Ids.AdditionalId = keyValueStoreService.GetString(SettingType.TransactionType.ToString(), "");
            // Receipts are built only for non-empty text. Otherwise the response keeps whatever
            // receipt values its constructor set.
            if (!string.IsNullOrEmpty(transactionDetails.Response.merchant_receipt))
            {
                transactionResponse.MerchantReceipt = CreateReceipt(transactionDetails.Response.merchant_receipt, settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Merchant);
            }
            if (!string.IsNullOrEmpty(transactionDetails.Response.customer_receipt))
            {
                transactionResponse.CustomerReceipt = CreateReceipt(transactionDetails.Response.customer_receipt, settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Customer);
            }

            // This runs last, so a cancelled status replaces any manual approval message set
            // above.
            if(transactionResponse.AuthorizationStatus == AuthorizationStatus.Cancelled){
                transactionResponse.EftMessage = "Cancel - Success";
            }
            return transactionResponse;
        }

        /// <summary>
        /// Process Report response
        /// </summary>
        /// <param name="details"></param>
        /// <param name="settingsService"></param>
        /// <returns></returns>
        public static ReportResponse ProcessReportResponse(TransactionDetails details, ISettingsService settingsService)
        {
            var report = new ReportResponse();

            var transactionDetails = details;
            // The merchant receipt is used only when the call succeeded and receipt text exists.
            // Otherwise error_detail becomes an Additional receipt.
            if (transactionDetails.Response.success && !string.IsNullOrEmpty(transactionDetails.Response.merchant_receipt))
            {
                report.Receipt = CreateReceipt(transactionDetails.Response.merchant_receipt, settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Merchant);
            }
            else
            {
                report.Receipt = CreateReceipt(transactionDetails.Response.error_detail, settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Additional);
            }

            return report;
        }

        /// <summary>
        /// Retrieving Result Code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private static ResultCode GetResultCode(bool code)
        {
            if(code){
                return ResultCode.Success;
            }
            else{
                return ResultCode.Error;
            }
        }

        /// <summary>
        /// Retrieving Transaction Type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static TransactionType GetTransactionType(string type)
        {
            switch (type)
            {
                case "PURCHASE": return TransactionType.Purchase;
                case "MOTO": return TransactionType.Purchase;
                case "REFUND": return TransactionType.Refund;
                default: return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Retrieving Authorization Status
        /// </summary>
        /// <param name="authStatus"></param>
        /// <returns></returns>
        private static AuthorizationStatus GetAuthStatus(string authStatus, IDictionary<string, bool> userOverride)
        {
            // Both keys are always written together, so a non-empty dictionary has both. A manual
            // approval becomes "000" and a manual decline becomes "202", which replaces the host
            // code.
            if (userOverride.Count > 0){
                if (userOverride["userOverride"] && userOverride["success"]){
                    authStatus = "000";
                }
                if (userOverride["userOverride"] && !userOverride["success"]){
                    authStatus = "202";
                }
            }

            // For example, "001" maps to Approved, "406" to Declined, and any unlisted code to
            // None.
            switch (authStatus)
            {
                case "511": return AuthorizationStatus.Cancelled;
                case "000": return AuthorizationStatus.Approved;
                case "001": return AuthorizationStatus.Approved;
                case "406": return AuthorizationStatus.Declined;
                case "202": return AuthorizationStatus.Declined;
                default: return AuthorizationStatus.None;
            }
        }

        /// <summary>
        /// Retrieving Verification Method
        /// Card read enttry getting
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private static EFTVerificationMethod GetVerificationMethod(string method)
        {
            // Mail and plain manual entry both map to CNP. Phone entry maps to
            // VoiceAuthentication.
            switch (method)
            {
                case "MANUAL_MAIL": return EFTVerificationMethod.CNP;
                case "MANUAL_PHONE": return EFTVerificationMethod.VoiceAuthentication;
                case "MANUAL": return EFTVerificationMethod.CNP;
                case "MAG_STRIPE": return EFTVerificationMethod.MagneticStripe;
                case "EMV_INSERT": return EFTVerificationMethod.OnlinePIN;
                case "EMV_CTLS": return EFTVerificationMethod.CTL;
                default: return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Retrieving Tender Type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static TenderType GetTenderType(string type)
        {
            // SAVINGS and CHEQUE accounts both count as Debit.
            switch (type)
            {
                case "CREDIT": return TenderType.Credit;
                case "SAVINGS": return TenderType.Debit;
                case "CHEQUE": return TenderType.Debit;
                default: return TenderType.Unknown;
            }
        }

        /// <summary>
        /// Create Receipt
        /// </summary>
        /// <param name="receiptText"></param>
        /// <param name="receiptLineWidth"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private static Receipt CreateReceipt(string receiptText, int receiptLineWidth, ReceiptType type)
        {
            var receipt = new Receipt(type);

            // Splits on "\n" only, and empty entries are kept. Empty text yields one empty line,
            // and a trailing newline adds an empty final line.
            var lines = receiptText.Split(new string[] { "\n" }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                // Each line is passed as the middle part with empty side parts, fitted to the
                // configured line width.
                receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(string.Empty, line, string.Empty, receiptLineWidth) });
            }

            return receipt;
        }
    }
}
