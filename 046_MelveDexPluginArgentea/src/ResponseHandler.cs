/*
 * Converts raw Argentea reply strings into domain results. Each Process method logs the raw reply,
 * has the mapper split it into an ArgenteaResponse, logs that, and then fills the result. The
 * amount in hundredths is divided by 100, the result code and authorization status come from the
 * Result field, and the tender type comes from the acquirer code. The masked card number and the
 * receipts are cut from the receipt text. Transaction receipts keep their lines as sent and carry
 * a must-print flag, while report receipts pass each line through ReceiptService.AlignLine at
 * width 60.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Core;
using System.Text.RegularExpressions;

namespace MelveDex.Plugin.Argentea
{
    internal class ResponseHandler : IResponseHandler
    {
        private readonly IArgenteaMapperService _argenteaMapperService;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public ResponseHandler(IArgenteaMapperService argenteaMapperService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _argenteaMapperService = argenteaMapperService;
        }

        public TransactionResponse ProcessPurchaseResponse(string cMsg, PurchaseRequest purchaseRequest)
        {
            var result = new TransactionResponse(purchaseRequest);
            // The raw reply is logged before parsing, so it is on record even if the mapper
            // throws.
            _pluginLogger.Log(LoggingLevel.INFO, "ArgenteaRawResponse: " + cMsg);

            var argenteaResponse = _argenteaMapperService.PurchaseArgenteaResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, argenteaResponse.ToString());

            // An empty Amount leaves the total as the constructor set it; otherwise the value is
            // in hundredths, so a parsed 1250 becomes 12.50.
            if (!String.IsNullOrEmpty(argenteaResponse.Amount))
            {
                result.AmountBreakdown.TotalAmount = AmountService.ParseStringToDecimal(argenteaResponse.Amount) / 100;
            }

            // Result drives both codes: "OK" gives Success and Approved, "KO" gives Success and
            // Declined, and anything else, including an empty field, gives Error and Declined.
            result.ResultCode = GetResultCode(argenteaResponse.Result);
            result.AuthorizationStatus = GetAuthStatus(argenteaResponse.Result);
            result.EftMessage = argenteaResponse.DescriptiveInformation;
            result.TenderType = GetTenderType(argenteaResponse.AcquirerCode);
            // The card number is taken from the receipt line containing PAN, not from a separate
            // field.
            result.CardDetails.CardNumber = GetPanNumber(argenteaResponse.Receipt);

            // The mandatory checks receive the result after its status fields are filled, so these
            // steps must stay after them; both receipts are built from the same receipt text.
            result.CustomerReceipt = (CreateReceipt(argenteaResponse.Receipt, ReceiptType.Customer,
                ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(result)));

            result.MerchantReceipt = (CreateReceipt(argenteaResponse.Receipt, ReceiptType.Merchant,
                ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(result)));

            return result;
        }

        public TransactionResponse ProcessRefundResponse(string cMsg, RefundRequest refundRequest)
        {
            // Refunds follow the purchase steps in the same order but are parsed with the
            // five-field refund layout.
            var result = new TransactionResponse(refundRequest);
            _pluginLogger.Log(LoggingLevel.INFO, "ArgenteaRawResponse: " + cMsg);

            var argenteaResponse = _argenteaMapperService.RefundArgenteaResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, argenteaResponse.ToString());

            if (!String.IsNullOrEmpty(argenteaResponse.Amount))
            {
                result.AmountBreakdown.TotalAmount = AmountService.ParseStringToDecimal(argenteaResponse.Amount) / 100;
            }

            result.ResultCode = GetResultCode(argenteaResponse.Result);
            result.AuthorizationStatus = GetAuthStatus(argenteaResponse.Result);
            result.EftMessage = argenteaResponse.DescriptiveInformation;
            result.TenderType = GetTenderType(argenteaResponse.AcquirerCode);
            result.CardDetails.CardNumber = GetPanNumber(argenteaResponse.Receipt);

            result.CustomerReceipt = (CreateReceipt(argenteaResponse.Receipt, ReceiptType.Customer,
                ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(result)));

            result.MerchantReceipt = (CreateReceipt(argenteaResponse.Receipt, ReceiptType.Merchant,
                ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(result)));

            return result;
        }

        public TransactionResponse ProcessVoidResponse(string cMsg, VoidRequest voidRequest)
        {
            var result = new TransactionResponse(voidRequest);
            _pluginLogger.Log(LoggingLevel.INFO, "ArgenteaRawResponse: " + cMsg);

            var argenteaResponse = _argenteaMapperService.VoidArgenteaResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, argenteaResponse.ToString());

            if (!String.IsNullOrEmpty(argenteaResponse.Amount))
            {
                result.AmountBreakdown.TotalAmount = AmountService.ParseStringToDecimal(argenteaResponse.Amount) / 100;
            }

            // A void sets no TenderType; the other fields are filled as for a purchase.
            result.ResultCode = GetResultCode(argenteaResponse.Result);
            result.AuthorizationStatus = GetAuthStatus(argenteaResponse.Result);
            result.EftMessage = argenteaResponse.DescriptiveInformation;
            result.CardDetails.CardNumber = GetPanNumber(argenteaResponse.Receipt);

            result.CustomerReceipt = (CreateReceipt(argenteaResponse.Receipt, ReceiptType.Customer,
                ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(result)));

            result.MerchantReceipt = (CreateReceipt(argenteaResponse.Receipt, ReceiptType.Merchant,
                ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(result)));

            return result;
        }

        public TransactionResponse ProcessGetLastTransResponse(string cMsgGetLastTrans)
        {
            // Built without an originating request; only the amount, result code and status are
            // filled.
            var result = new TransactionResponse();
            _pluginLogger.Log(LoggingLevel.INFO, "ArgenteaRawResponse: " + cMsgGetLastTrans);

            var argenteaResponse = _argenteaMapperService.GetLastTransArgenteaResponse(cMsgGetLastTrans);
            _pluginLogger.Log(LoggingLevel.INFO, argenteaResponse.ToString());

            result.AmountBreakdown.TotalAmount = AmountService.ParseStringToDecimal(argenteaResponse.Amount) / 100;
            result.ResultCode = GetResultCode(argenteaResponse.Result);
            result.AuthorizationStatus = GetAuthStatus(argenteaResponse.Result);

            return result;
        }

        public TransactionResponse ProcessRePrintResponse(string cMsgRePrint)
        {
            // A reprint fills only the two receipts, so the mandatory checks see a result with no
            // status set.
            var result = new TransactionResponse();
            _pluginLogger.Log(LoggingLevel.INFO, "ArgenteaRawResponse: " + cMsgRePrint);

            var argenteaResponse = _argenteaMapperService.RePrintArgenteaResponse(cMsgRePrint);
            _pluginLogger.Log(LoggingLevel.INFO, argenteaResponse.ToString());

            result.CustomerReceipt = (CreateReceipt(argenteaResponse.Receipt, ReceiptType.Customer,
                ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(result)));

            result.MerchantReceipt = (CreateReceipt(argenteaResponse.Receipt, ReceiptType.Merchant,
                ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(result)));

            return result;
        }

        public ReportResponse ProcessXReportAsyncResponse(string cMsg)
        {
            var result = new ReportResponse();
            _pluginLogger.Log(LoggingLevel.INFO, "ArgenteaRawResponse: " + cMsg);

            var argenteaResponse = _argenteaMapperService.XReportArgenteaResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, argenteaResponse.ToString());
            // Each report line goes through ReceiptService.AlignLine with width 60 and empty
            // strings on both sides.
            result.Receipt = CreateReceipt(argenteaResponse.Receipt, 60, ReceiptType.XReport);

            return result;
        }

        public ReportResponse ProcessZReportAsyncResponse(string cMsg)
        {
            var result = new ReportResponse();
            _pluginLogger.Log(LoggingLevel.INFO, "ArgenteaRawResponse: " + cMsg);

            var argenteaResponse = _argenteaMapperService.ZReportArgenteaResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, argenteaResponse.ToString());

            result.Receipt = CreateReceipt(argenteaResponse.Receipt, 60, ReceiptType.ZReport);

            return result;
        }


        /// <summary>
        /// Only the exact, case-sensitive values "OK" and "KO" count as Success; "ok", " OK" or an
        /// empty field give Error.
        /// </summary>
        private ResultCode GetResultCode(string authCode)
        {
            if (authCode == "OK" || authCode == "KO")
            {
                return ResultCode.Success;

            }
            else
            {
                return ResultCode.Error;
            }
        }

        /// <summary>
        /// Only the exact value "OK" approves; "KO", an empty field or any other text gives
        /// Declined, so an Error result is also Declined.
        /// </summary>
        private AuthorizationStatus GetAuthStatus(string result)
        {
            if (result == "OK")
            {
                return AuthorizationStatus.Approved;
            }
            else
            {
                return AuthorizationStatus.Declined;
            }
        }

        /// <summary>
        /// Matches case-insensitively by upper-casing first, so "refund" maps to Refund; unmatched
        /// text gives Unknown, and a null argument throws on ToUpper.
        /// </summary>
        private TransactionType GetTransactionType(string transactionType)
        {
            transactionType = transactionType.ToUpper();
            if (transactionType == "PURCHASE")
                return TransactionType.Purchase;
            else if (transactionType == "REFUND")
                return TransactionType.Refund;
            else if (transactionType == "VOID")
                return TransactionType.Void;
            else
                return TransactionType.Unknown;
        }

        /// <summary>
        /// A null or empty code gives Unknown, exactly "00" gives Credit, and any other non-empty
        /// code, such as "01", gives Debit.
        /// </summary>
        private TenderType GetTenderType(string code)
        {
            if (String.IsNullOrEmpty(code))
            {
                return TenderType.Unknown;
            }
            if (String.Equals(code, "00"))
            {
                return TenderType.Credit;
            }
            else
            {
                return TenderType.Debit;
            }
        }

        /// <summary>
        /// Builds a report receipt by splitting on "\n", keeping empty lines, and passing each line
        /// to ReceiptService.AlignLine with the given width. The text is not checked for null, and
        /// lines are added to the list the Receipt constructor provides.
        /// </summary>
        private static Receipt CreateReceipt(string receiptText, int receiptLineWidth, ReceiptType type)
        {
            var receipt = new Receipt(type);
            var allLines = receiptText.Split(new string[] { "\n" }, System.StringSplitOptions.None);
            foreach (var line in allLines)
            {
                receipt.Lines.Add(new ReceiptLine()
                {
                    Line = ReceiptService.AlignLine(string.Empty, line, string.Empty, receiptLineWidth)
                });
            }
            return receipt;
        }

        /// <summary>
        /// Builds a transaction receipt that keeps each line as sent. A null or empty text returns
        /// the receipt with only its type, its mandatory flag and the Lines the constructor set;
        /// otherwise Lines is replaced by a new list. A "\r\n" reply keeps "\r" at each line end,
        /// because only '\n' splits.
        /// </summary>
        private static Receipt CreateReceipt(string receipt, ReceiptType type, bool mandatory)
        {
            var result = new Receipt(type, mandatory);

            if (string.IsNullOrEmpty(receipt))
                return result;

            result.Lines = new List<ReceiptLine>();
            var allLines = receipt.Split('\n');
            foreach (var line in allLines)
            {
                result.Lines.Add(new ReceiptLine() { Line = line });
            }

            return result;
        }

        /// <summary>
        /// Scans every line and keeps the last one containing the case-sensitive substring PAN,
        /// reduced to digits and '*'; with no such line the result is empty. For example, lines
        /// "DATA" and "PAN ****1234" give "****1234". The mapper's Receipt is a split element or an
        /// empty string, so Split here does not see null.
        /// </summary>
        private string GetPanNumber(string receipt)
        {
            string pannumber = string.Empty;
            var lines = receipt.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("PAN"))
                {
                    pannumber = lines.GetValue(i).ToString();
                    RemovePAN(ref pannumber);
                }
            }
            return pannumber;
        }

        /// <summary>
        /// Strips every character other than digits and '*', writing back through ref; for example,
        /// "PAN: 1234 **** 5678" becomes "1234****5678".
        /// </summary>
        private void RemovePAN(ref string pan)
        {
            string strRegex = @"[^0-9*]";
            pan = Regex.Replace(pan, strRegex, @"");
        }
    }
}
