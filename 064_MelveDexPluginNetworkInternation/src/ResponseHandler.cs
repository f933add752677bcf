/*
 * Parses replies from the payment terminal into plugin domain objects. GetHeaderAndBody first
 * splits every reply into a header word and a JSON body. An "error" header, or for transaction
 * replies any reply at all, is passed to CreateErrorAndThrow, which turns status codes into
 * EFTException or EAException. Status, transaction, cancel and report bodies are then deserialized
 * into NI* models and mapped. MapToTransaction builds a TransactionResponse through the
 * GetAuthStatus, GetResultCode, GetEFTVerificationMethod, GetTransactionType and GetTenderType
 * lookups, and MapToReceiptLines lays receipts out to the given width.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.NetworkInternational.Communication.Model;
using MelveDex.Domain;
using Newtonsoft.Json;

namespace MelveDex.Plugin.NetworkInternational
{
    public class ResponseHandler
    {
        /// <summary>
        /// A reply made of only CR LF; DAL.SendAndReceive drops replies equal to this and reads
        /// again.
        /// </summary>
        public static string Empty = "\r\n";

        /// <summary>
        /// An error reply reaches the return below only when CreateErrorAndThrow lets it pass, that
        /// is with status 0, or status 200 and "Cannot cancel transaction". It is then reported as
        /// in progress and not complete, with the error message as display text. Any other header
        /// is deserialized directly as NIBaseResponse.
        /// </summary>
        public static NIBaseResponse ProcessStatusResponse(string response, PluginLogger pluginLogger)
        {
            Info info = GetHeaderAndBody(response);
            if (info.Header.Equals(Header.Error))
            {
                CreateErrorAndThrow(info, pluginLogger);
                Body.Error errorBody = JsonConvert.DeserializeObject<Body.Error>(info.Body);
                return new NIBaseResponse()
                {
                    DisplayText = errorBody.message,
                    Complete = false,
                    InProgress = true
                };
            }
            return JsonConvert.DeserializeObject<NIBaseResponse>(info.Body);
        }

        /// <summary>
        /// Runs CreateErrorAndThrow on every reply, whatever its header. A body whose status is
        /// missing or 0 passes, since Json.NET leaves a missing int at 0, while other statuses
        /// throw before mapping. When baseRequest is given, it seeds the TransactionResponse.
        /// </summary>
        public static TransactionResponse ProcessTransactionResponse(string response, int receiptWidth, PluginLogger pluginLogger, BaseRequest baseRequest = null)
        {
            Info info = GetHeaderAndBody(response);
            CreateErrorAndThrow(info, pluginLogger);
            return MapToTransaction(JsonConvert.DeserializeObject<NITransactionResponse>(info.Body), receiptWidth, pluginLogger, baseRequest);
        }

        /// <summary>
        /// Error replies are checked only when the header is "error". Anything that gets past is
        /// mapped with canceled set, so its authorization status is always Cancelled.
        /// </summary>
        public static TransactionResponse ProcessCancelResponse(string response, int receiptWidth, PluginLogger pluginLogger)
        {
            Info info = GetHeaderAndBody(response);
            if (info.Header.Equals(Header.Error))
            {
                CreateErrorAndThrow(info, pluginLogger);
            }
            return MapToTransaction(JsonConvert.DeserializeObject<NITransactionResponse>(info.Body), receiptWidth, pluginLogger, null, true);
        }
        
        /// <summary>
        /// Returns true when a parameter is set, which GetResultCode treats as a request for input,
        /// or when the terminal reports it is no longer in progress. Complete is copied out
        /// whatever the result.
        /// </summary>
        public static bool IsLastMessage(NIBaseResponse response, out bool complete)
        {
            complete = response.Complete;
            return (response.Parameter != null || !response.InProgress);
        }

        /// <summary>
        /// Any header other than "error" counts as success, including the empty header produced
        /// when the reply does not match the expected pattern.
        /// </summary>
        public static bool IsCancelSuccessful(string response)
        {
            Info info = GetHeaderAndBody(response);

            return (!info.Header.Equals(Header.Error));
        }

        private static void CreateErrorAndThrow(Info r, PluginLogger pluginLogger)
        {
            

            Body.Error body = JsonConvert.DeserializeObject<Body.Error>(r.Body);
            string msg = body.message + " status code: " + body.status;
            pluginLogger.Log(LoggingLevel.WARNING, msg);

            // Both early returns let the caller carry on; status 0 is also what a body without a
            // status field deserializes to.
            if (body.status == 200 && body.message.Equals("Cannot cancel transaction"))
            {
                return;
            }

            if (body.status == 0)
            {
                return;
            }

            switch (body.status)
            {
                case 203:
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError,
                        "Could not parse the request");
                case 204:
                    // Matching is done on the lowercased combined text, so the letter case the
                    // terminal uses does not matter.
                    if (msg.ToLower().Contains("already been voided"))
                    {
                        throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError,
                            "Transaction has already been voided");
                    }
                    if (msg.ToLower().Contains("pan does not match"))
                    {
                        throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError,
                            ParamName.VerificationValue, "The entered PAN does not match card value");
                    }
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError,
                            "Could not parse the request");
                case 207:
                    throw new EFTException(EFTException.EFTErrorCode.SessionAlreadyStarted,
                        "Transaction not found");
                case 300:
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure,
                        "Could not communicate with the terminal: PED not connected");
                case 110:
                    throw new EAException(EAException.EAErrorCode.DeviceIsBusy,
                        "Terminal is busy");
                case 205:
                    throw new EFTException(EFTException.EFTErrorCode.FailureToStartSession, msg);
                // Unlisted statuses keep the full logged text; a message "X" with status 150 is
                // thrown as "X status code: 150".
                default:
                    throw new EFTException(EFTException.EFTErrorCode.NoSession, msg);
            }
        }

        /// <summary>
        /// Expects a word, one space, then a body in braces, so 'error {"message":"Terminal is
        /// busy","status":110}' gives header "error" and that JSON as the body. A reply that does
        /// not match yields an empty header and body rather than an exception. The catch turns any
        /// exception raised while matching into UnableToProcessResponse.
        /// </summary>
        private static Info GetHeaderAndBody(string response)
        {
            try
            {
                // The greedy .* runs to the last closing brace, so nested JSON objects stay in the
                // body; because . does not match a newline, the body must be on one line.
                string pattern = @"(\w*) ({.*})";
                Regex regex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);

                Match match = regex.Match(response);

                Info r = new Info(match.Groups[1].ToString());
                r.Body = match.Groups[2].ToString();

                return r;
            }
            catch (Exception e)
            {
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }
        }

        /// <summary>
        /// Builds the domain result from a deserialized transaction body. A body that is neither
        /// complete nor in progress is treated as a timeout and thrown.
        /// </summary>
        private static TransactionResponse MapToTransaction(NITransactionResponse niTrans, int receiptWidth, PluginLogger pluginLogger, BaseRequest baseRequest = null,
            bool canceled = false)
        {
            if (!niTrans.Complete && !niTrans.InProgress)
            {
                throw new EFTException(EFTException.EFTErrorCode.Timeout, "Transaction timed out while waiting");
            }

            TransactionResponse t = baseRequest == null? new TransactionResponse() : new TransactionResponse(baseRequest);

            // Missing ids become empty strings, so the ids set here are never null.
            t.Ids = new TransactionIdentification
            {
                TransactionId = niTrans.SourceId ?? string.Empty,
                EFTTransactionId = niTrans.AuthCode ?? string.Empty,
                AdditionalId = niTrans?.UniqueOrderId ?? string.Empty,
            };
            
            // A cancel reply is always marked Cancelled, whatever its result code.
            t.AuthorizationStatus = canceled ? AuthorizationStatus.Cancelled : GetAuthStatus(niTrans);
            t.ResultCode = GetResultCode(niTrans);
            // The terminal sends the total in minor units, so "1250" maps back to 12.50, the
            // reverse of RequestHandler.ParseAmount.
            t.AmountBreakdown = new AmountBreakdown
            {
                TotalAmount = AmountService.ParseAmount(niTrans.Amount) / 100,
                TipAmount = AmountService.ParseAmount(niTrans.TipAmount),
                CashbackAmount = AmountService.ParseAmount(niTrans.Cashback),
                CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(niTrans.Currency)
            };
            t.VerificationMethod = GetEFTVerificationMethod(niTrans);
            t.TransactionType = GetTransactionType(niTrans.Type);
            t.CustomerSignature = null;
            t.CardDetails = new CardDetails()
            {
                CardNumber = niTrans.PanMasked,
                CardIssuer = niTrans.CardType
            };
            // Empty receipts are set first, so both receipts are non-null even when the reply
            // carries none.
            t.CustomerReceipt = new Receipt(ReceiptType.Customer);
            t.MerchantReceipt = new Receipt(ReceiptType.Merchant);
            t.TenderType = GetTenderType(niTrans.Type);

            // While the status is Cancelled or WaitingForInput, the terminal's display text is
            // shown; otherwise the result code description is used.
            t.EftMessage = (t.AuthorizationStatus == AuthorizationStatus.Cancelled || t.AuthorizationStatus == AuthorizationStatus.WaitingForInput) ? niTrans.DisplayText : niTrans.ResultCodeDescription;
         

            // Mandatory is decided only after the receipt is attached, because the ReceiptService
            // checks take the whole TransactionResponse being built.
            if (niTrans.CustReceipt != null)
            {
                t.CustomerReceipt = MapToReceiptLines(niTrans.CustReceipt, ReceiptType.Customer, receiptWidth, pluginLogger);
                t.CustomerReceipt.Mandatory =
                    ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(t);
            }
            if (niTrans.MerchReceipt != null)
            {
                t.MerchantReceipt = MapToReceiptLines(niTrans.MerchReceipt, ReceiptType.Merchant, receiptWidth, pluginLogger);
                t.MerchantReceipt.Mandatory =
                    ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(t);
            }

            // A signature request adds a yes/no verification for the caller to answer.
            if (t.ResultCode == ResultCode.SignatureVerificationNeeded)
            {
                t.VerificationInfo.Add(new Verification
                {
                    DataType = DataType.Bool,
                    DisplayText = "Please verify signature",
                    VerificationType = VerificationType.Signature,
                });
            }

            // A magstripe confirmation adds a text verification. Its prompt is the EFT message,
            // which here is the display text because a set parameter gives WaitingForInput or
            // Cancelled.
            if (t.ResultCode == ResultCode.VerifyCardData)
            {
                t.VerificationInfo.Add(new Verification
                {
                    DataType = DataType.String,
                    DisplayText = t.EftMessage
                    , VerificationType = VerificationType.CardData,
                });
            }

            return t;
        }

        /// <summary>
        /// Error replies go through CreateErrorAndThrow first. A body of type "Z" is laid out as a
        /// Z report receipt, and any other type as an X report.
        /// </summary>
        public static ReportResponse ProcessReportResponse(String response, int receiptWidth, PluginLogger pluginLogger)
        {
            Info info = GetHeaderAndBody(response);
            if (info.Header.Equals(Header.Error))
            {
                CreateErrorAndThrow(info, pluginLogger);
            }
            NIReportResponse niReport = JsonConvert.DeserializeObject<NIReportResponse>(info.Body);

            return new ReportResponse
            {
                Receipt = MapToReceiptLines(niReport.Receipt, niReport.Type == "Z" ? ReceiptType.ZReport : ReceiptType.XReport, receiptWidth, pluginLogger)
            };
        }

        /// <summary>
        /// Only the three eposAlipay types map to QR; card types give Unknown rather than a card
        /// tender.
        /// </summary>
        private static TenderType GetTenderType(string type)
        {
            if (type == "eposAlipaySale" ||
                type == "eposAlipayRefund" ||
                type == "eposAlipayVoid")
            {
                return TenderType.QR;
            }
            return TenderType.Unknown;
        }        

        /// <summary>
        /// Builds one ReceiptLine per terminal line, then logs the whole laid-out receipt once at
        /// TRACE level after the loop.
        /// </summary>
        private static Receipt MapToReceiptLines(List<NIReceiptLine> niLines, ReceiptType type, int receiptWidth, PluginLogger pluginLogger)
        {
            var receipt = new Receipt(type);

            string rec = "";

            foreach (NIReceiptLine line in niLines)
            {
                var l = new ReceiptLine();
                string[] formats = null;
                // Style is a list of words separated by spaces. A leading "bold-text" makes the
                // line bold and takes the size from the second word; otherwise the first word is
                // the size. For example, "bold-text large-text" gives BOLD LARGE, and
                // "medium-text" gives NORMAL MEDIUM.
                if (!string.IsNullOrEmpty(line.Style))
                {
                    char[] delim = {' '};
                    formats = line.Style.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    var large = formats[0] == "bold-text" ? true : false;
                    l.TextWeight = large ? TextWeight.BOLD : TextWeight.NORMAL;
                    l.TextSize = large ? GetTextSize(formats[1]) : GetTextSize(formats[0]);
                }

                // Lines containing five dashes in a row are cut to the receipt width, so a 40-dash
                // line on a 32-column receipt keeps 32 dashes. The terminal's line object is
                // changed in place.
                if(!string.IsNullOrEmpty(line.Text) && line.Text.Contains("-----"))
                {
                    if(receiptWidth < line.Text.Length)
                    {
                        line.Text = line.Text.Substring(0, receiptWidth);
                    }
                }

                // ReceiptService.AlignLine combines TextLeft, Text and TextRight into one line of
                // receiptWidth.
                l.Line = ReceiptService.AlignLine(line.TextLeft, line.Text, line.TextRight, receiptWidth);
                receipt.Lines.Add(l);

                rec += l.Line + "\n";
            }

            pluginLogger.Log(LoggingLevel.TRACE, "Receipt:\n" + rec);

            return receipt;
        }

        /// <summary>
        /// x-small and small both map to SMALL, and any unknown or missing style also falls back to
        /// SMALL.
        /// </summary>
        private static TextSize GetTextSize(string style)
        {
            switch (style)
            {
                case "x-small-text":
                    return TextSize.SMALL;
                case "small-text":
                    return TextSize.SMALL;
                case "medium-text":
                    return TextSize.MEDIUM;
                case "large-text":
                    return TextSize.LARGE;
            }

            return TextSize.SMALL;
        }

        /// <summary>
        /// A pending parameter outranks the result code and gives WaitingForInput. Otherwise "00"
        /// is approved, 25, 96, 51, 98 and 99 are declined, and 95 is cancelled.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(NITransactionResponse trans)
        {
            if (trans.Parameter != null)
            {
                return AuthorizationStatus.WaitingForInput;
            }
            switch (trans.ResultCode)
            {
                case "00":
                    return AuthorizationStatus.Approved;
                case "25":
                case "96":
                case "51":
                case "98":
                case "99":
                    return AuthorizationStatus.Declined;
                case "95":
                    return AuthorizationStatus.Cancelled;
                // Any other code, including none, falls back here: the eposAlipay types are
                // approved or declined by their Success flag, and other types get None.
                default:
                    {
                        // fix for Alipay transactions.
                        if (trans.Type == "eposAlipaySale" || trans.Type == "eposAlipayRefund" || trans.Type == "eposAlipayVoid")
                        {
                            if (trans.Success)
                            {
                                return AuthorizationStatus.Approved;
                            }

                            return AuthorizationStatus.Declined;
                        }

                        return AuthorizationStatus.None;
                    }
            }
        }

        /// <summary>
        /// Without a parameter the result is Success even for a declined transaction, since the
        /// authorization status carries the outcome. "signature" and "magstripeconfirm" ask for
        /// verification, and any other parameter asks for further information.
        /// </summary>
        private static ResultCode GetResultCode(NITransactionResponse trans)
        {

            if (trans.Parameter != null)
            {
                if (trans.Parameter == "signature")
                {
                    return ResultCode.SignatureVerificationNeeded;
                }

                if (trans.Parameter == "magstripeconfirm")
                {
                    return ResultCode.VerifyCardData;
                }
                return ResultCode.FurtherInformationNeeded;
            }
         
            return ResultCode.Success;
        }

        /// <summary>
        /// eposAlipay types are always Mobile. For cards the CVM text decides, with PIN split by
        /// the Offline flag and unknown values giving Unknown.
        /// </summary>
        private static EFTVerificationMethod GetEFTVerificationMethod(NITransactionResponse trans)
        {
            if (trans.Type == "eposAlipaySale" || trans.Type == "eposAlipayRefund" || trans.Type == "eposAlipayVoid")
            {
                return EFTVerificationMethod.Mobile;
            }
            switch (trans.CVM)
            {
                case "PIN":
                    if (trans.Offline)
                    {
                        return EFTVerificationMethod.OfflinePIN;
                    }

                    return EFTVerificationMethod.OnlinePIN;
                case "SIGN":
                    return EFTVerificationMethod.Signature;
                case "NONE":
                    return EFTVerificationMethod.None;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// eposRefundVoid maps to Void together with the sale voids; unknown or null types give
        /// Unknown.
        /// </summary>
        private static TransactionType GetTransactionType(string type)
        {
            switch (type)
            {
                case "eposSale":
                case "eposAlipaySale":
                    return TransactionType.Purchase;
                case "eposRefund":
                case "eposAlipayRefund":
                    return TransactionType.Refund;
                case "eposVoid":
                case "eposAlipayVoid":
                case "eposRefundVoid":
                    return TransactionType.Void;
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Builds a minimal error result carrying only the given ids and message; this method sets
        /// no amounts, receipts or authorization status.
        /// </summary>
        internal static TransactionResponse CreateErrorResponse(TransactionIdentification ids, String eftMessage)
        {
            TransactionResponse resp = new TransactionResponse();
            resp.Ids = ids;
            resp.ResultCode = ResultCode.Error;
            resp.EftMessage = eftMessage;

          
            return resp;

        }
    }
}
