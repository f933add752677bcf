/*
 * Turns raw terminal replies into domain results. Each public method first runs
 * ProcessBaseResponse, which strips a two-character header, splits on '/' and cuts field 0 down to
 * its last character, then reads fields by position. A field 0 of "E" marks an error: transaction
 * methods turn it into a declined TransactionResponse with ResultCode.Error, while the report
 * method raises an EFTException through CreateErrorAndThrow. Successful purchase, refund and void
 * replies read the result code in field 2 through GetAuthStatus and, when approved, read card,
 * batch, id, amount and time subfields from field 3 split on ':'. ConfirmAmount and DCCmessage
 * check or extract amounts from shorter replies.
 */
using System;
using System.Linq;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Domain;

namespace MelveDex.Plugin.VivaCY.COM
{
    internal class ResponseHandler
    {
        /// <summary>
        /// Carriage return followed by line feed.
        /// </summary>
        public static string Empty = "\r\n";

        /// <summary>
        /// The "E" check runs before anything else, so an error reply is never read as a
        /// transaction result.
        /// </summary>
        public static TransactionResponse ProcessPurchaseResponse(PurchaseRequest request, string response, PluginLogger pluginLogger)
        {
            var reponse_fields = ProcessBaseResponse(response, pluginLogger);

            if (reponse_fields[0] == "E")
            {
                return ProcessErrorResponse(reponse_fields, request, pluginLogger);
            }

            // Check for isConnected(Z/X report not successful)
            if (reponse_fields.Length == 4 && reponse_fields[3].Split(Separators.SubFieldSeparator).Length == 1)
            {
                // Dropping the first two fields moves the original field 3 to index 1, where
                // ProcessErrorResponse reads the error code; e.g. fields [R, a, b, 999] become [b,
                // 999] and give the busy message.
                reponse_fields = reponse_fields.Skip(2).ToArray();
                return ProcessErrorResponse(reponse_fields, request, pluginLogger);
            }

            // Field 2 holds the result code. ResultCode stays Success even for a decline, which
            // shows only in AuthorizationStatus.
            var result = new TransactionResponse(request)
            {
                ResultCode = ResultCode.Success,
                TransactionType = TransactionType.Purchase,
                VerificationMethod = EFTVerificationMethod.Unknown,
                AuthorizationStatus = GetAuthStatus(reponse_fields[2]),
            };
            // Ids, tender type and currency come from the request rather than the reply, so they
            // are set whatever the status turns out to be.
            result.Ids.TransactionId = request.TransactionId;
            result.Ids.MerchantOrderId = request.MerchantOrderId;
            result.TenderType = request.TenderType;
            result.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;
            // A status of None, from an unrecognized code, matches neither case and leaves only
            // the fields set above.
            switch (result.AuthorizationStatus)
            {
                case AuthorizationStatus.Approved:
                    // Field 3 must hold at least 16 ':'-separated subfields, since indexes up to
                    // 15 are read; fewer throw IndexOutOfRangeException.
                    var fields = reponse_fields[3].Split(Separators.SubFieldSeparator);
                    result.CardDetails.CardIssuer = fields[0];
                    result.CardDetails.CardNumber = fields[1];
                    result.Ids.BatchNumber = fields[11];
                    result.Ids.EFTTransactionId = fields[14];
                    // Subfields 12 and 13 are joined with ';', so "A" and "B" give "A;B".
                    result.Ids.AdditionalId = string.Join(";", fields[12], fields[13]);
                    // Subfield 6 is in minor units: if AmountService.ParseAmount yields 1250, the
                    // total is 12.50.
                    result.AmountBreakdown.TotalAmount = ConvertAmount(fields[6], 2);
                    result.Ids.TransactionDateTime = fields[15];
                    // An approval with no terminal transaction id in subfield 14 is reported as
                    // declined.
                    if (string.IsNullOrEmpty(result.Ids.EFTTransactionId))
                    {
                        result.AuthorizationStatus = AuthorizationStatus.Declined;
                    }
                    break;
                case AuthorizationStatus.Declined:
                    // A declined reply carries no amounts, so the request's breakdown is used.
                    result.AmountBreakdown = request.AmountBreakdown;
                    result.Ids.TransactionDateTime = DateTime.Now.ToString("yyyyMMddHHmmss"); // response does not return date, set current
                    break;

            }

            return result;
        }

        /// <summary>
        /// Reads the same field positions as ProcessPurchaseResponse, and keeps an approval even
        /// when subfield 14 is empty.
        /// </summary>
        public static TransactionResponse ProcessRefundResponse(RefundRequest request, String response, PluginLogger pluginLogger)
        {
            string[] reponse_fields = ProcessBaseResponse(response, pluginLogger);

            if (reponse_fields[0] == "E")
            {
                return ProcessErrorResponse(reponse_fields, request, pluginLogger);
            }

            var result = new TransactionResponse(request)
            {
                ResultCode = ResultCode.Success,
                TransactionType = TransactionType.Refund,
                VerificationMethod = EFTVerificationMethod.Unknown,
                AuthorizationStatus = GetAuthStatus(reponse_fields[2])
            };
            result.Ids.TransactionId = request.TransactionId;
            result.Ids.MerchantOrderId = request.MerchantOrderId;
            result.TenderType = request.TenderType;
            result.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;
            switch (result.AuthorizationStatus)
            {
                case AuthorizationStatus.Approved:
                    var fields = reponse_fields[3].Split(Separators.SubFieldSeparator);
                    result.CardDetails.CardIssuer = fields[0];
                    result.CardDetails.CardNumber = fields[1];
                    result.Ids.BatchNumber = fields[11];
                    result.Ids.EFTTransactionId = fields[14];
                    result.Ids.AdditionalId = string.Join(";", fields[12], fields[13]);
                    result.AmountBreakdown.TotalAmount = ConvertAmount(fields[6], 2);
                    result.Ids.TransactionDateTime = fields[15];
                    break;
                case AuthorizationStatus.Declined:
                    result.AmountBreakdown = request.AmountBreakdown;
                    result.Ids.TransactionDateTime = DateTime.Now.ToString("yyyyMMddHHmmss"); // response does not return date, set current
                    break;

            }

            return result;
        }

        /// <summary>
        /// Reads the same field positions as ProcessRefundResponse.
        /// </summary>
        public static TransactionResponse ProcessVoidResponse(VoidRequest request, String response, PluginLogger pluginLogger)
        {
            string[] reponse_fields = ProcessBaseResponse(response, pluginLogger);

            if (reponse_fields[0] == "E")
            {
                return ProcessErrorResponse(reponse_fields, request, pluginLogger);
            }

            var result = new TransactionResponse(request)
            {
                ResultCode = ResultCode.Success,
                TransactionType = TransactionType.Refund,
                VerificationMethod = EFTVerificationMethod.Unknown,
                AuthorizationStatus = GetAuthStatus(reponse_fields[2]),
            };
            result.Ids.TransactionId = request.TransactionId;
            result.Ids.MerchantOrderId = request.MerchantOrderId;
            result.TenderType = request.TenderType;
            result.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;
            switch (result.AuthorizationStatus)
            {
                case AuthorizationStatus.Approved:
                    var fields = reponse_fields[3].Split(Separators.SubFieldSeparator);
                    result.CardDetails.CardIssuer = fields[0];
                    result.CardDetails.CardNumber = fields[1];
                    result.Ids.BatchNumber = fields[11];
                    result.Ids.EFTTransactionId = fields[14];
                    result.Ids.AdditionalId = string.Join(";", fields[12], fields[13]);
                    result.AmountBreakdown.TotalAmount = ConvertAmount(fields[6], 2);
                    result.Ids.TransactionDateTime = fields[15];
                    break;
                case AuthorizationStatus.Declined:
                    result.AmountBreakdown = request.AmountBreakdown;
                    result.Ids.TransactionDateTime = DateTime.Now.ToString("yyyyMMddHHmmss"); // response does not return date, set current
                    break;
            }

            return result;
        }

        /// <summary>
        /// Any error reply throws. For code "888" (empty batch), an X report still throws, with an
        /// "X-report" message. On success the receipt type is set and the totals field after the
        /// status goes into the receipt lines.
        /// </summary>
        public static ReportResponse ProcessReportResponse(string response, bool IsZReport, PluginLogger pluginLogger)
        {
            var response_fields = ProcessBaseResponse(response, pluginLogger);
            var result = new ReportResponse();
            if (response_fields[0] == "E")
            {
                // CreateErrorAndThrow throws on every path, so an error reply never reaches the
                // code below.
                CreateErrorAndThrow(response_fields, IsZReport, pluginLogger);
            }

            result.Receipt.ReceiptType = IsZReport ? ReceiptType.ZReport : ReceiptType.XReport;
            // Fields 0 to 2 are skipped and each later field becomes one receipt line, so a reply
            // of exactly three fields gives an empty receipt.
            result.Receipt.Lines.AddRange(response_fields.Skip(3).Select(totals => new ReceiptLine(totals)));

            return result;
        }

        /// <summary>
        /// Compares the expected amount with the last field of a three- or four-field reply; a
        /// reply of any other length returns false.
        /// </summary>
        public static bool ConfirmAmount(string sessionId, decimal Amount, string response, PluginLogger pluginLogger)
        {
            var reponse_fields = ProcessBaseResponse(response, pluginLogger);
            // The amount is written as "F" plus whole cents, truncated toward zero: 12.345 gives
            // 1234.5 and then "F1234". Values beyond the Int32 range make Decimal.ToInt32 throw
            // OverflowException.
            string amount = "F" + Decimal.ToInt32(Amount * 100).ToString();

            if ((reponse_fields.Length == 3 && amount == reponse_fields[2]) ||
                (reponse_fields.Length == 4 && amount == reponse_fields[3]))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For a three-field reply whose type is "I", returns the ':'-split subfields of field 2
        /// with subfield 0 replaced by the converted amount; any other reply returns null.
        /// </summary>
        public static string[] DCCmessage(string response, PluginLogger pluginLogger)
        {
            var reponse_fields = ProcessBaseResponse(response, pluginLogger);

            if (reponse_fields.Length == 3 && reponse_fields[0] == "I")
            {
                var dccInfo = reponse_fields[2].Split(Separators.SubFieldSeparator);
                // Subfield 2 gives the number of decimals. A non-numeric value leaves precision at
                // 0, so the amount is not scaled.
                Int32.TryParse(dccInfo[2], out int precision);
                // Subfield 0 loses its first character before conversion. If ParseAmount reads
                // "1234" as 1234, then "F1234" with precision 2 becomes 12.34, stored back as a
                // string in the current culture's format.
                dccInfo[0] = ConvertAmount(dccInfo[0].Substring(1), precision).ToString();

                return dccInfo;
            }

            return null;
        }

        /// <summary>
        /// Entry point for callers that hold the raw reply text; it parses the text and then maps
        /// the error code like the array overload.
        /// </summary>
        public static TransactionResponse ProcessErrorResponse(string response, BaseRequest request, PluginLogger pluginLogger)
        {
            var responseFields = ProcessBaseResponse(response, pluginLogger);

            return ProcessErrorResponse(responseFields, request, pluginLogger);
        }

        /// <summary>
        /// Builds a declined result with ResultCode.Error, keeps the request's ids, amounts and
        /// tender type, and sets a user message from the code in field 1. The reply must have at
        /// least two fields.
        /// </summary>
        private static TransactionResponse ProcessErrorResponse(string[] response, BaseRequest request, PluginLogger pluginLogger)
        {
            var eftTerminalErrorCode = "";
            if (response != null)
            {
                eftTerminalErrorCode = response[1];
            }

            var result = new TransactionResponse(request);
            result.Ids.TransactionId = request.TransactionId;
            result.Ids.MerchantOrderId = request.MerchantOrderId;
            result.AuthorizationStatus = AuthorizationStatus.Declined;
            result.ResultCode = ResultCode.Error;
            result.VerificationMethod = EFTVerificationMethod.Unknown;
            result.AmountBreakdown = request.AmountBreakdown;
            result.TenderType = request.TenderType;

            // Each case logs the reply's fields joined again with '/', which shows the message
            // after header stripping.
            switch (eftTerminalErrorCode)
            {
                case "001":
                    result.EftMessage = "Protocol not supported";
                    pluginLogger.Log(LoggingLevel.DEBUG, "Protocol not supported, error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    break;
                case "002":
                    result.EftMessage = "Transaction declined, duplicate request received.";
                    pluginLogger.Log(LoggingLevel.DEBUG, "Same request has been previously made, error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    break;
                case "003":
                    result.EftMessage = "Unexpected/unsupported request.";
                    pluginLogger.Log(LoggingLevel.DEBUG, "Invalid Request (e.g. formatting or unexpected/unsupported request), error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    break;
                case "004":
                    result.EftMessage = "Currency " + request.AmountBreakdown.CurrencyCode.ToString() + " is not valid.";
                    pluginLogger.Log(LoggingLevel.DEBUG, "Currency " + request.AmountBreakdown.CurrencyCode.ToString() + " is not valid, error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    break;
                case "100":
                    result.EftMessage = "Transaction declined, EFT terminal error";
                    pluginLogger.Log(LoggingLevel.DEBUG, "Terminal problem, error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    break;
                case "999":
                    result.EftMessage = "EFT terminal is busy. Please try again. ";
                    pluginLogger.Log(LoggingLevel.DEBUG, "Terminal is busy, error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    break;
                // This code is text rather than a three-digit number and must match exactly.
                case "DTRANS NOT FOUND":
                    result.EftMessage = "Transaction not found";
                    pluginLogger.Log(LoggingLevel.DEBUG, "Transaction not found, error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    break;
                default:
                    result.EftMessage = "Unknown error sent from EFT terminal";
                    pluginLogger.Log(LoggingLevel.DEBUG, "Unknown error sent from terminal: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Every public method relies on this layout: field 0 ends with the type letter, field 1 is
        /// the code in error replies, field 2 is the result and field 3 holds the details.
        /// </summary>
        private static string[] ProcessBaseResponse(string response, PluginLogger pluginLogger)
        {
            // Null or empty text throws EFTException with UnableToProcessResponse instead of
            // returning fields.
            if (string.IsNullOrEmpty(response))
            {
                pluginLogger.Log(LoggingLevel.DEBUG, "Null sent from terminal");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Terminal returned empty response");
            }
            response = response.Remove(0, 2); // remove SOH and <LEN>
            // After the header is removed, "xyE/999" splits into ["xyE", "999"] and the next step
            // cuts field 0 to "E". An empty field 0 would make that Substring throw.
            var reponse_fields = response.Split(Separators.FieldSeparator);
            reponse_fields[0] = reponse_fields[0].Substring(reponse_fields[0].Length - 1); // remove <TID>

            return reponse_fields;
        }

        /// <summary>
        /// Returns false only when the reply minus its last character equals MEL0102 (no receipt)
        /// or MEL0202 (receipt); e.g. "MEL0102" plus one trailing character matches. An empty reply
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static bool HeaderMissmatch(string response, bool IsReceiptInResponse)
        {
            var compareHeader = "";
            if (!IsReceiptInResponse)
            {
                compareHeader = "MEL0102";
            }
            else
            {
                compareHeader = "MEL0202";
            }
            string MELreceiptMessage = response.Substring(0, response.Length - 1); // response consists of MEL0102 + EmptyMessage, the message sent back obviously does not contain EmptyMessage split. So here we take this out for clarity.
            if (compareHeader == MELreceiptMessage)
            {
                return false;
            }
            else { return true; }
        }

        /// <summary>
        /// Maps the error code in field 1 to an EFTException after a debug log: 001 gives
        /// RequestArgumentError, 003 gives UnexpectedDataReceived, 999 gives Timeout and any
        /// unlisted code gives Unknown.
        /// </summary>
        private static void CreateErrorAndThrow(string[] response, bool IsZReport, PluginLogger pluginLogger)
        {
            var eftTerminalErrorCode = "";
            if (response != null)
            {
                eftTerminalErrorCode = response[1];
            }

            switch (eftTerminalErrorCode)
            {
                case "001":
                    pluginLogger.Log(LoggingLevel.DEBUG, "Protocol not supported, error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "Request parameter invalid");
                case "003":
                    pluginLogger.Log(LoggingLevel.DEBUG, "Invalid Request (e.g. formatting or unexpected/unsupported request), error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    throw new EFTException(EFTException.EFTErrorCode.UnexpectedDataReceived, "Unexpected data received");
                case "888":
                    pluginLogger.Log(LoggingLevel.DEBUG, "Empty batch, error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    if (IsZReport)
                    {
                        throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not complete Z-report");
                    }
                    // For an X report, the empty-batch case leaves the switch and reaches the
                    // X-report throw below, which is the only way to get there.
                    break;
                case "999":
                    pluginLogger.Log(LoggingLevel.DEBUG, "Terminal is busy, error: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    throw new EFTException(EFTException.EFTErrorCode.Timeout, "Unable to process the request");
                default:
                    pluginLogger.Log(LoggingLevel.DEBUG, "Unknown error sent from terminal: " + string.Join(Separators.FieldSeparator.ToString(), response));
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Unknown error sent from terminal");
            }
            throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not complete X-report");
        }

        /// <summary>
        /// Needs a non-empty string. The character before the two-digit code is ignored, so "R33"
        /// and "X33" both give Declined, and an internal error also counts as a decline.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(string result)
        {
            switch (result.Substring(1)) // sunmi result consists of: <RST> = X+NN
            {
                case Constants.SUCCESS:
                    return AuthorizationStatus.Approved;
                case Constants.DECLINED:
                    return AuthorizationStatus.Declined;
                case Constants.INTERNALERR:
                    return AuthorizationStatus.Declined;
                default:
                    return AuthorizationStatus.None;
            }
        }

        /// <summary>
        /// Divides the parsed value by 10 to the power of precision: precision 2 turns 1250 into
        /// 12.50, and precision 0 leaves it unchanged.
        /// </summary>
        private static decimal ConvertAmount(string amount, int precision)
        {
            return AmountService.ParseAmount(amount) / ((int)Math.Pow(10, precision));
        }
    }

    /// <summary>
    /// Field and subfield delimiters, used both for parsing and for rebuilding the logged reply
    /// text.
    /// </summary>
    internal class Separators
    {
        public const char FieldSeparator = '/';
        public const char SubFieldSeparator = ':';
    }
}
