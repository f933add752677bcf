/*
 * Turns raw terminal replies into domain results. ProcessResponse wraps the bytes in a
 * UnionResponse and sets the authorization status from the transaction status. It then builds
 * either a declined result from the original request, through HandleUnsuccessfulTransaction, or an
 * approved one from the reply's fields plus receipts read through ReceiptHandler. The EftMessage
 * combines the return code, the response text and an optional status label.
 * ValidateZReportResponse checks a pair of settlement replies, and the "QR" suffix added to
 * AdditionalId here is what RequestHandler later tests and strips for QR lookups and voids.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Linq;
using System.Text;
using static MelveDex.Domain.EFT.EFTException;

namespace MelveDex.Plugin.UnionPay
{
    class ResponseHandler
    {
        /// <summary>
        /// qr should be true for QR transactions, so that the stored AdditionalId carries the
        /// marker that later lookup and void requests test for.
        /// </summary>
        public static TransactionResponse ProcessResponse(byte[] response, BaseRequest request, PluginLogger pluginLogger, bool qr = false)
        {
            var umsResponse = new UnionResponse(response, pluginLogger);
            pluginLogger.Log(LoggingLevel.INFO, "Message from terminal: " + umsResponse.FullResponse);
            var melveDexReponse = new TransactionResponse(request);
            melveDexReponse.AmountBreakdown = new AmountBreakdown();
            // An empty status or "0" gives Approved. A non-"00" return code then overrides it to
            // Declined.
            melveDexReponse.AuthorizationStatus = GetAuthStatus(umsResponse.TransactionStatus, pluginLogger);

            if(umsResponse.ReturnCode != "00")
            {
                // May throw on a host network error; otherwise it returns the same object filled
                // from the request and marked Declined.
                melveDexReponse = HandleUnsuccessfulTransaction(umsResponse, request, melveDexReponse, pluginLogger);
            }
            else
            {
                // The parsed terminal amount is in minor units, so 1234 becomes 12.34.
                melveDexReponse.AmountBreakdown.TotalAmount = AmountService.ParseAmount(umsResponse.Amount) / 100;
                melveDexReponse.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;
                melveDexReponse.CardDetails.CardNumber = umsResponse.CardNumber;
                melveDexReponse.Ids.TransactionId = request.TransactionId;
                melveDexReponse.Ids.EFTTransactionId = umsResponse.EFTTransactioId;
                // The trace ID is kept as AdditionalId, and RequestHandler sends it back,
                // zero-padded to six characters, as the original document number in voids.
                melveDexReponse.Ids.AdditionalId = umsResponse.TraceId;
                if (qr)
                {
                    melveDexReponse.Ids.AdditionalId += "QR";
                }
                
                // Both receipts come from rereading receipt.txt, so they reflect the file at this
                // moment rather than data in the reply.
                melveDexReponse.MerchantReceipt = ReceiptHandler.GetReceipt(ReceiptType.Merchant, pluginLogger);
                melveDexReponse.CustomerReceipt = ReceiptHandler.GetReceipt(ReceiptType.Customer, pluginLogger);
                // The reply gives only month and day; FormatDateToUTC supplies the current year
                // and clock time.
                melveDexReponse.Ids.TransactionDateTime = FormatDateToUTC(umsResponse.Date, pluginLogger);
                melveDexReponse.CardDetails.CardIssuer = umsResponse.CardIssuer + "|" + umsResponse.BankId;
                melveDexReponse.TenderType = GetTenderType(umsResponse.TenderType);
                melveDexReponse.VerificationMethod = EFTVerificationMethod.Unknown;
                // Overwrites the TransactionId set from the request above, so approved results
                // carry the reply's ERPOrderNo instead.
                melveDexReponse.Ids.TransactionId = umsResponse.ERPOrderNo;
            }

            // Runs for both outcomes. For example, return code "00", text T and status "0" give
            // "00: T - " followed by the Success label, while an unknown status adds no suffix.
            var responseString = GetResponseCode(umsResponse.TransactionStatus);
            melveDexReponse.EftMessage = umsResponse.ReturnCode + ": " + umsResponse.RespChin;
            if (!(string.IsNullOrEmpty(responseString)))
            {
                melveDexReponse.EftMessage += " - " + responseString;        
            }

            return melveDexReponse;
        }

        /// <summary>
        /// Maps each single-character TransactionStatus to a fixed Chinese text label. Unknown
        /// codes give an empty string, which ProcessResponse leaves out of the message.
        /// </summary>
        private static string GetResponseCode(string code)
        {
            switch(code)
            {
                case ResponseItems.TransactionStatus.Success:
                    return "成功";
                case ResponseItems.TransactionStatus.Timeout:
                    return "超时";
                case ResponseItems.TransactionStatus.Voided:
                    return "已撤销";
                case ResponseItems.TransactionStatus.Refunded:
                    return "已退货";
                case ResponseItems.TransactionStatus.Reversed:
                    return "已冲正";
                case ResponseItems.TransactionStatus.Failed:
                    return "失败";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Parse both byte responses and log info.
        /// Only check if Bank Card Z-report passed.
        /// </summary>
        public static void ValidateZReportResponse(byte[] bankReport, byte[] qrReport, PluginLogger pluginLogger)
        {
            var bankReportText = Encoding.GetEncoding("gb2312").GetString(bankReport);
            pluginLogger.Log(LoggingLevel.INFO, "Response from bank card report: " + bankReportText);
            var qrReportText = Encoding.GetEncoding("gb2312").GetString(qrReport);
            pluginLogger.Log(LoggingLevel.INFO, "\nResponse from QR report: " + qrReportText);
            var umsResponse = new UnionResponse(bankReport, pluginLogger);
            // Success requires the bank-card return code "00" (ReportSuccess); any other code is
            // logged and throws UnableToProcessRequest.
            if (!(umsResponse.ReturnCode.Equals(ResponseItems.ResponseCode.ReportSuccess)))
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Error validating Z report: " + umsResponse.RespChin);
                throw new EFTException(EFTErrorCode.UnableToProcessRequest, "Could not complete Z-report");
            }
        }

        /// <summary>
        /// Credit "00" and Debit "01" map directly; Other "02" and any unknown code give
        /// TenderType.Unknown.
        /// </summary>
        private static TenderType GetTenderType(string t)
        {
            switch(t)
            {
                case ResponseItems.CardType.Debit:
                    return TenderType.Debit;
                case ResponseItems.CardType.Credit:
                    return TenderType.Credit;
                default:
                    return TenderType.Unknown;
            }
        }

        /// <summary>
        /// Takes in the month and day from the terminal response and combines them
        /// with the current year and time of day, then converts the result to UTC.
        /// </summary>
        private static string FormatDateToUTC(string date, PluginLogger pluginLogger)
        {
            try
            {
                // A TryParse failure leaves month or day at 0, which the DateTime constructor
                // rejects. That exception, or one from a date shorter than four characters, lands
                // in the catch and becomes EFTException.
                Int32.TryParse(date.Substring(0, 2), out int month);
                Int32.TryParse(date.Substring(2, 2), out int day);
                DateTime localTime = new DateTime(DateTime.Now.Year, month, day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                // ToUniversalTime treats the constructed value as local time, and ToString uses
                // the current culture's default format.
                return localTime.ToUniversalTime().ToString();
            }
            catch (Exception e)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse Date Time from UMS. Value: " + date);
                throw new EFTException(EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }
        }

        /// <summary>
        /// Fills amount, currency and TransactionId from the original request rather than from the
        /// reply.
        /// </summary>
        private static TransactionResponse HandleUnsuccessfulTransaction(UnionResponse uResponse, BaseRequest request, TransactionResponse lsResponse, PluginLogger pluginLogger)
        {
            // A host network error is not turned into a declined result; instead it throws
            // HostConnection to the caller.
            if (uResponse.ReturnCode == ResponseItems.ResponseCode.HostNetworkError)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "HandleUnsuccessfulTransaction: " + uResponse.ReturnCode + ": " + uResponse.RespChin);
                throw new EFTException(EFTErrorCode.HostConnection, "Terminal could not connect to the host");
            }
            lsResponse.AmountBreakdown.TotalAmount = request.AmountBreakdown.TotalAmount;
            lsResponse.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;
            lsResponse.Ids.TransactionId = request.TransactionId;
            lsResponse.AuthorizationStatus = AuthorizationStatus.Declined;
            // User cancellation and a missing original transaction stay Declined but get
            // ResultCode.Success; every other code gives ResultCode.Error.
            if (uResponse.ReturnCode.Equals(ResponseItems.ResponseCode.UserCanceled)
                || uResponse.ReturnCode.Equals(ResponseItems.ResponseCode.OriginalTransactionDoesNotExist))
            {
                lsResponse.ResultCode = ResultCode.Success;
            }
            else
            {
                lsResponse.ResultCode = ResultCode.Error;
            }
            return lsResponse;
        }

        private static AuthorizationStatus GetAuthStatus(string uAuth, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.INFO, "Transaction Status: " + uAuth);
            // A null status matches neither check and is therefore Declined.
            if (uAuth == string.Empty || uAuth == ResponseItems.TransactionStatus.Success)
            {
                return AuthorizationStatus.Approved;
            }
            return AuthorizationStatus.Declined;
        }
    }
}
