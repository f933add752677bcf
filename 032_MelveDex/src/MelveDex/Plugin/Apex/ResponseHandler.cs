/*
 * Turns replies from the Apex terminal interface into the program's own response objects. The
 * purchase, refund, void and last-transaction methods all follow the same steps. Each one logs the
 * raw reply as JSON and copies its ids, card, amount, date and currency into a
 * TransactionResponse. It then derives the verification method, result code and authorization
 * status through small switch helpers, picks the message to show, and splits the receipt text into
 * merchant and customer copies. The two report methods deserialize the batch-totals JSON only when
 * the web call succeeded. They pass the result to CreateReportReceipt, which lays out a Z
 * (settlement) or X (summary) receipt. Receipt line width is read from the settings service on
 * every call, so a changed setting takes effect on the next reply.
 */
using EcrComInterface;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Apex.COM;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Design;
using System.Net.NetworkInformation;
using RefundRequest = MelveDex.Domain.EFT.RefundRequest;
using VoidRequest = MelveDex.Domain.EFT.VoidRequest;

namespace MelveDex.Plugin.Apex
{
    /// <summary>
    /// Holds no mutable state beyond the two injected services, so each method's result depends
    /// only on its arguments and on what those services return.
    /// </summary>
    internal class ResponseHandler : IResponseHandler
    {
        /// <summary>
        /// Source of SettingType.ReceiptLineWidth, which both receipt builders use to pad and
        /// centre every line.
        /// </summary>
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Every transaction method logs at INFO twice: once with the raw reply and once with the
        /// mapped result.
        /// </summary>
        private readonly IPluginLogger _pluginLogger;

        public ResponseHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Maps a SaleResponse into a TransactionResponse. The request supplies the id written to
        /// both TransactionId and EFTTransactionId, while auth code, additional id and batch number
        /// come from the terminal reply. Any change here has to be repeated in the refund, void and
        /// last-transaction methods, which repeat this mapping line for line.
        /// </summary>
        public TransactionResponse ProcessPurchaseResponse(SaleResponse response, PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Apex Response: " + JsonConvert.SerializeObject(response));

            TransactionResponse transactionResponse = new TransactionResponse(purchaseRequest);
            transactionResponse.Ids.TransactionId = purchaseRequest.TransactionId;
            transactionResponse.Ids.EFTTransactionId = purchaseRequest.TransactionId;
            transactionResponse.Ids.AuthCode = response.PosAuthCode;
            // RRN and invoice number are packed into one string. A null in either becomes an empty
            // part rather than failing.
            transactionResponse.Ids.AdditionalId = GetAdditionalId(response.PosRRN, response.PosInvoiceNumber);
            transactionResponse.Ids.BatchNumber = response.PosBatchNumber;
            // Date and time are joined into one string. For example, an eight-character PosDate
            // and a six-character PosTime give 14 characters in yyyyMMddHHmmss order. If both are
            // null the concatenation is empty and the block is skipped. If only one is present,
            // the length no longer matches and ParseExact throws FormatException.
            var transTime = response.PosDate + response.PosTime;
            if (!string.IsNullOrEmpty(transTime))
            {
                // Parsing and then formatting with the same pattern gives back the same 14
                // characters for valid input. Anything that is not a real date, such as month 13,
                // throws here instead of being stored.
                var date = DateTime.ParseExact(transTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                var str = date.ToString("yyyyMMddHHmmss");
                transactionResponse.Ids.TransactionDateTime = str;
            }

            transactionResponse.CardDetails.CardNumber = response.PosPan;
            transactionResponse.CardDetails.CardIssuer = response.PosIssuerName;

            transactionResponse.AmountBreakdown.TotalAmount = response.PosAmount;
            if (!string.IsNullOrEmpty(response.PosCurrencyCode))
            {
                // The currency text is read as a number, so "840" becomes (CurrencyCode)840.
                // Enum.ToObject does not check that the value is a defined member. int.Parse
                // throws on non-numeric text.
                transactionResponse.AmountBreakdown.CurrencyCode = (CurrencyCode)Enum.ToObject(typeof(CurrencyCode), int.Parse(response.PosCurrencyCode));
            }

            transactionResponse.TransactionType = TransactionType.Purchase;

            // The cardholder-verification id is tried first. For example, PosCVMId 1 gives
            // OnlinePIN and stops there.
            transactionResponse.VerificationMethod = GetVerificationMethod(response.PosCVMId);
            // Ids 9 (None) and unmapped values (Unknown) fall through to the card-entry mode. For
            // example, PosCVMId 9 with PosCardEntryModeId 6 ends as MagneticStripeAndSignature.
            if (transactionResponse.VerificationMethod == EFTVerificationMethod.None || transactionResponse.VerificationMethod == EFTVerificationMethod.Unknown)
            {
                transactionResponse.VerificationMethod = GetVerificationMethod2(response.PosCardEntryModeId);
            }

            // ResultCode reflects only whether the web call itself succeeded. AuthorizationStatus
            // comes from the terminal's response status, so a Success result can still carry
            // Declined.
            transactionResponse.ResultCode = GetResultCode(response.WebResponseStatus);
            transactionResponse.AuthorizationStatus = GetAuthStatus(response.PosRespStatus);

            //set error message
            transactionResponse.EftMessage = response.PosRespText;
            // When the web call failed, the web error description replaces the terminal's response
            // text as the message shown to the user.
            if (transactionResponse.ResultCode == ResultCode.Error)
            {
                transactionResponse.EftMessage = response.WebResponseErrorDesc;
            }

            // Both copies are built from the same text and width and differ only in their
            // ReceiptType. With no receipt text, both receipt properties are left as the
            // constructor set them.
            if (!string.IsNullOrEmpty(response.PosReceipt))
            {
                transactionResponse.MerchantReceipt = CreateReceipt(response.PosReceipt, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Merchant);
                transactionResponse.CustomerReceipt = CreateReceipt(response.PosReceipt, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Customer);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Transaction Response: " + JsonConvert.SerializeObject(transactionResponse));
            return transactionResponse;
        }

        /// <summary>
        /// Same mapping as the purchase method, with TransactionType set to Refund and the ids
        /// taken from the refund request.
        /// </summary>
        public TransactionResponse ProcessRefundResponse(RefundResponse response, RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Apex Response: " + JsonConvert.SerializeObject(response));

            TransactionResponse transactionResponse = new TransactionResponse(refundRequest);
            transactionResponse.Ids.TransactionId = refundRequest.TransactionId;
            transactionResponse.Ids.EFTTransactionId = refundRequest.TransactionId;
            transactionResponse.Ids.AuthCode = response.PosAuthCode;
            transactionResponse.Ids.AdditionalId = GetAdditionalId(response.PosRRN, response.PosInvoiceNumber);
            transactionResponse.Ids.BatchNumber = response.PosBatchNumber;
            var transTime = response.PosDate + response.PosTime;
            if (!string.IsNullOrEmpty(transTime))
            {
                var date = DateTime.ParseExact(transTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                var str = date.ToString("yyyyMMddHHmmss");
                transactionResponse.Ids.TransactionDateTime = str;
            }

            transactionResponse.CardDetails.CardNumber = response.PosPan;
            transactionResponse.CardDetails.CardIssuer = response.PosIssuerName;

            transactionResponse.AmountBreakdown.TotalAmount = response.PosAmount;
            if (!string.IsNullOrEmpty(response.PosCurrencyCode))
            {
                transactionResponse.AmountBreakdown.CurrencyCode = (CurrencyCode)Enum.ToObject(typeof(CurrencyCode), int.Parse(response.PosCurrencyCode));
            }

            // This is the only line whose value differs from the purchase mapping.
            transactionResponse.TransactionType = TransactionType.Refund;

            transactionResponse.VerificationMethod = GetVerificationMethod(response.PosCVMId);
            if (transactionResponse.VerificationMethod == EFTVerificationMethod.None || transactionResponse.VerificationMethod == EFTVerificationMethod.Unknown)
            {
                transactionResponse.VerificationMethod = GetVerificationMethod2(response.PosCardEntryModeId);
            }

            transactionResponse.ResultCode = GetResultCode(response.WebResponseStatus);
            transactionResponse.AuthorizationStatus = GetAuthStatus(response.PosRespStatus);

            //set error message
            transactionResponse.EftMessage = response.PosRespText;
            if (transactionResponse.ResultCode == ResultCode.Error)
            {
                transactionResponse.EftMessage = response.WebResponseErrorDesc;
            }

            if (!string.IsNullOrEmpty(response.PosReceipt))
            {
                transactionResponse.MerchantReceipt = CreateReceipt(response.PosReceipt, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Merchant);
                transactionResponse.CustomerReceipt = CreateReceipt(response.PosReceipt, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Customer);
            }
            
            _pluginLogger.Log(LoggingLevel.INFO, "Transaction Response: " + JsonConvert.SerializeObject(transactionResponse));
            return transactionResponse;
        }

        /// <summary>
        /// Same mapping as the purchase method, with TransactionType set to Void and the ids taken
        /// from the void request.
        /// </summary>
        public TransactionResponse ProcessVoidResponse(VoidResponse response, VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Apex Response: " + JsonConvert.SerializeObject(response));

            TransactionResponse transactionResponse = new TransactionResponse(voidRequest);
            transactionResponse.Ids.TransactionId = voidRequest.TransactionId;
            transactionResponse.Ids.EFTTransactionId = voidRequest.TransactionId;
            transactionResponse.Ids.AuthCode = response.PosAuthCode;
            transactionResponse.Ids.AdditionalId = GetAdditionalId(response.PosRRN, response.PosInvoiceNumber);
            transactionResponse.Ids.BatchNumber = response.PosBatchNumber;
            var transTime = response.PosDate + response.PosTime;
            if (!string.IsNullOrEmpty(transTime))
            {
                var date = DateTime.ParseExact(transTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                var str = date.ToString("yyyyMMddHHmmss");
                transactionResponse.Ids.TransactionDateTime = str;
            }

            transactionResponse.CardDetails.CardNumber = response.PosPan;
            transactionResponse.CardDetails.CardIssuer = response.PosIssuerName;

            transactionResponse.AmountBreakdown.TotalAmount = response.PosAmount;
            if (!string.IsNullOrEmpty(response.PosCurrencyCode))
            {
                transactionResponse.AmountBreakdown.CurrencyCode = (CurrencyCode)Enum.ToObject(typeof(CurrencyCode), int.Parse(response.PosCurrencyCode));
            }

            // Fixed to Void, whatever kind of transaction the reply refers to.
            transactionResponse.TransactionType = TransactionType.Void;

            transactionResponse.VerificationMethod = GetVerificationMethod(response.PosCVMId);
            if (transactionResponse.VerificationMethod == EFTVerificationMethod.None || transactionResponse.VerificationMethod == EFTVerificationMethod.Unknown)
            {
                transactionResponse.VerificationMethod = GetVerificationMethod2(response.PosCardEntryModeId);
            }

            transactionResponse.ResultCode = GetResultCode(response.WebResponseStatus);
            transactionResponse.AuthorizationStatus = GetAuthStatus(response.PosRespStatus);

            //set error message
            transactionResponse.EftMessage = response.PosRespText;
            if (transactionResponse.ResultCode == ResultCode.Error)
            {
                transactionResponse.EftMessage = response.WebResponseErrorDesc;
            }

            if (!string.IsNullOrEmpty(response.PosReceipt))
            {
                transactionResponse.MerchantReceipt = CreateReceipt(response.PosReceipt, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Merchant);
                transactionResponse.CustomerReceipt = CreateReceipt(response.PosReceipt, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Customer);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Transaction Response: " + JsonConvert.SerializeObject(transactionResponse));
            return transactionResponse;
        }

        /// <summary>
        /// Handles an enquiry reply, which has no request object behind it. The ids and transaction
        /// type come from the record that storeService returns as the last transaction. That
        /// record's properties are read directly, so a stored transaction must exist before this is
        /// called.
        /// </summary>
        public TransactionResponse ProcessGetLastTransactionResponse(EnquiryResponse response, IStoreService storeService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Apex Response: " + JsonConvert.SerializeObject(response));

            // Built with the parameterless constructor, because there is no request to seed it
            // from.
            TransactionResponse transactionResponse = new TransactionResponse();
            var transaction = storeService.GetLastTransaction();
            // The stored record's RefTransactionId stands in for the request id used by the other
            // three methods.
            transactionResponse.Ids.TransactionId = transaction.RefTransactionId;
            transactionResponse.Ids.EFTTransactionId = transaction.RefTransactionId;
            transactionResponse.Ids.AuthCode = response.PosAuthCode;
            transactionResponse.Ids.AdditionalId = GetAdditionalId(response.PosRRN, response.PosInvoiceNumber);
            transactionResponse.Ids.BatchNumber = response.PosBatchNumber;
            var transTime = response.PosDate + response.PosTime;
            if (!string.IsNullOrEmpty(transTime))
            {
                var date = DateTime.ParseExact(transTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                var str = date.ToString("yyyyMMddHHmmss");
                transactionResponse.Ids.TransactionDateTime = str;
            }

            transactionResponse.CardDetails.CardNumber = response.PosPan;
            transactionResponse.CardDetails.CardIssuer = response.PosIssuerName;

            transactionResponse.AmountBreakdown.TotalAmount = response.PosAmount;
            if (!string.IsNullOrEmpty(response.PosCurrencyCode))
            {
                transactionResponse.AmountBreakdown.CurrencyCode = (CurrencyCode)Enum.ToObject(typeof(CurrencyCode), int.Parse(response.PosCurrencyCode));
            }

            // The type is copied from the stored record rather than fixed, so an enquiry about a
            // refund reports Refund.
            transactionResponse.TransactionType = transaction.TransactionType;

            transactionResponse.VerificationMethod = GetVerificationMethod(response.PosCVMId);
            if (transactionResponse.VerificationMethod == EFTVerificationMethod.None || transactionResponse.VerificationMethod == EFTVerificationMethod.Unknown)
            {
                transactionResponse.VerificationMethod = GetVerificationMethod2(response.PosCardEntryModeId);
            }

            transactionResponse.ResultCode = GetResultCode(response.WebResponseStatus);
            transactionResponse.AuthorizationStatus = GetAuthStatus(response.PosRespStatus);
            transactionResponse.EftMessage = response.PosRespText;

            //set error message
            if (transactionResponse.ResultCode == ResultCode.Error)
            {
                transactionResponse.EftMessage = response.WebResponseErrorDesc;
            }

            //set receipt
            if (!string.IsNullOrEmpty(response.PosReceipt))
            {
                transactionResponse.MerchantReceipt = CreateReceipt(response.PosReceipt, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Merchant);
                transactionResponse.CustomerReceipt = CreateReceipt(response.PosReceipt, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Customer);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Transaction Response: " + JsonConvert.SerializeObject(transactionResponse));
            return transactionResponse;
        }

        /// <summary>
        /// Settlement produces a "Z" report; the totals arrive as a JSON string inside the reply
        /// and are deserialized only when the web call succeeded.
        /// </summary>
        public ReportResponse ProcessSettlementResponse(SettlementWithTotalsResponse response, IStoreService storeService)
        {
            // The reply is logged as JSON, including the raw batch-totals string.
            _pluginLogger.Log(LoggingLevel.INFO, "Apex Settlement Response: " + JsonConvert.SerializeObject(response));

            var receiptLineWidth = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);

            ReportResponse reportResult = new ReportResponse();
            // A null here is never dereferenced. CreateReportReceipt returns on any non-success
            // WebStatus before it reads the totals.
            BatchTotals objBatchTotal = response.WebResponseStatus == EnumsWebCallStatus.Success ? JsonConvert.DeserializeObject<BatchTotals>(response.BatchTotals) : null;
            // Carries the three values CreateReportReceipt uses to choose between a failure line,
            // the terminal's own message, or the full totals layout.
            ResponseStatusDetail objSettlementStatusDetail = new ResponseStatusDetail();
            objSettlementStatusDetail.WebStatus = response.WebResponseStatus;
            objSettlementStatusDetail.PosResponseCode = response.PosRespCode;
            objSettlementStatusDetail.PosResponseText = response.PosRespText;
            // "Z" selects the Settlement Report heading and adds a Settlement Approved line after
            // each batch.
            Receipt reportDetail = CreateReportReceipt(objBatchTotal, "Z", objSettlementStatusDetail, this._settingsService);
            reportResult.Receipt = reportDetail;
            return reportResult;
        }

        /// <summary>
        /// Summary (X) counterpart of ProcessSettlementResponse. It follows the same steps, with
        /// the same null handling of the totals on a failed web call.
        /// </summary>
        public ReportResponse ProcessAuditReportResponse(AuditReportResponse response, IStoreService storeService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Apex SummaryReport Response: " + JsonConvert.SerializeObject(response));
            var receiptLineWidth = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);

            // Deserialized only on success. On failure the null is ignored, for the same reason as
            // in the settlement method.
            BatchTotals objBatchTotal = response.WebResponseStatus == EnumsWebCallStatus.Success ? JsonConvert.DeserializeObject<BatchTotals>(response.BatchTotals) : null;
            ResponseStatusDetail objsummaryReportStatusDetail = new ResponseStatusDetail();
            objsummaryReportStatusDetail.WebStatus = response.WebResponseStatus;
            objsummaryReportStatusDetail.PosResponseCode = response.PosRespCode;
            objsummaryReportStatusDetail.PosResponseText = response.PosRespText;
            // "X" gives the Summary Report heading and leaves out the per-batch Settlement
            // Approved lines.
            Receipt reportReceipt = CreateReportReceipt(objBatchTotal, "X", objsummaryReportStatusDetail, this._settingsService);
            ReportResponse reportResult = new ReportResponse();
            reportResult.Receipt = reportReceipt;
            return reportResult;
        }

        /// <summary>
        /// Maps the terminal's CVM id. Only 1, 2, 3 and 9 have a mapping, and every other id
        /// returns Unknown. Callers treat Unknown, like None, as the cue to try the card-entry mode
        /// instead.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(int method)
        {
            switch (method)
            {
                case 1:  // PIN method
                    return EFTVerificationMethod.OnlinePIN;
                case 2:  // SIGNATURE method
                    return EFTVerificationMethod.Signature;
                case 3:  // IMPLIED PIN method
                    return EFTVerificationMethod.OfflinePIN;
                case 9:  // NO CVM method
                    return EFTVerificationMethod.None;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }
        /// <summary>
        /// Fallback mapping from the card-entry mode id. Only 6, 2 and 5 produce a method. Ids 1,
        /// 7, 9 and all others return None, so the final verification method can still be None
        /// after both lookups.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod2(int method)
        {
            switch (method)
            {
                case 6: // Contact Read Only
                    return EFTVerificationMethod.MagneticStripeAndSignature;
                case 2: // Fallback Contact Read Only
                    return EFTVerificationMethod.MagneticStripe;
                case 5: // Contact Integrated Circuit Card
                    return EFTVerificationMethod.OfflinePINAndSignature;

                case 1:  // Manual Entry Card
                case 7:  // Contactless Integrated Circuit Card
                case 9:  // Magnetic Stripe Phone
                default:
                    return EFTVerificationMethod.None;
            }
        }


        /// <summary>
        /// Status 0 gives Approved and 1 gives Declined. Any other value, for example 2, gives None
        /// rather than throwing.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(int authStatus)
        {
            switch (authStatus)
            {
                case 0:  // 'Approved'
                    return AuthorizationStatus.Approved;
                case 1:  // 'Declined'
                    return AuthorizationStatus.Declined;
                default:
                    
                    return AuthorizationStatus.None;
            }
        }

        /// <summary>
        /// Splits only on "\n". With CRLF text, each line keeps its trailing "\r".
        /// StringSplitOptions.None keeps blank lines, so "A\n\nB" yields three lines and a trailing
        /// newline yields a final empty line. Each line goes through AlignLine with empty middle
        /// and right parts and the configured width.
        /// </summary>
        private static Receipt CreateReceipt(string receiptText, int receiptLineWidth, ReceiptType type)
        {
            var receipt = new Receipt(type);
            var lines = receiptText.Split(new[] { "\n" }, StringSplitOptions.None);
            foreach (var linetext in lines)
            {
                var line = new ReceiptLine()
                {
                    Line = ReceiptService.AlignLine(linetext, string.Empty, string.Empty, (int)receiptLineWidth)
                };
                receipt.Lines.Add(line);
            }
            return receipt;
        }

        /// <summary>
        /// Every web-call status other than Success, whatever its value, becomes Error.
        /// </summary>
        private static ResultCode GetResultCode(EnumsWebCallStatus code)
        {
            return code == EnumsWebCallStatus.Success ? ResultCode.Success : ResultCode.Error;
        }

        /// <summary>
        /// Checks run in a fixed order. A failed web call gives the heading, a spacer and a failure
        /// line. Response code "NT" gives the heading, a spacer and the terminal's text. Otherwise
        /// one section is written per batch, followed by grand totals. A type other than "Z" or "X"
        /// gets no heading and no Settlement Approved lines.
        /// </summary>
        private static Receipt CreateReportReceipt(BatchTotals apexResponse, string type, ResponseStatusDetail reportStatusDetail, ISettingsService settingService)
        {
            //type value = Z for settlement  & X for summary
            var receiptLineWidth = settingService.GetValueInt(SettingType.ReceiptLineWidth);
            var reportReceipt = new Receipt();
            if (type == "Z")
            {
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("Settlement Report", (int)receiptLineWidth), TextSize = TextSize.LARGE, TextWeight = TextWeight.BOLD });
            }
            if (type == "X")
            {
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("Summary Report", (int)receiptLineWidth), TextSize = TextSize.LARGE, TextWeight = TextWeight.BOLD });
            }
            reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(null, null, receiptLineWidth) });
            // Returns before touching apexResponse, which is null whenever the web call did not
            // succeed.
            if (reportStatusDetail.WebStatus != EnumsWebCallStatus.Success)
            {
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Apex status is failed.", null, (int)receiptLineWidth) });
                return reportReceipt;
            }
            // On this path the totals are not read at all, so an empty or incomplete totals object
            // does not matter here.
            if (reportStatusDetail.PosResponseCode == "NT")
            {
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(reportStatusDetail.PosResponseText, null, (int)receiptLineWidth) });
                return reportReceipt;
            }
            // On this path Batches must be non-null. Each batch is written with its own currency
            // symbol, so batches in different currencies each show their own symbol.
            foreach (var batch in apexResponse.Batches)
            {
                var currSymbol = batch.CurrSymbol;
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", batch.Tid, (int)receiptLineWidth) });
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Merchant ID:", batch.Mid, (int)receiptLineWidth) });
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Batch  Num.:", batch.BatchNum, (int)receiptLineWidth) });
                // The printed date and time come from the local clock when the receipt is built,
                // not from the reply. Every batch therefore shows almost the same stamp.
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Date:" + DateTime.Now.ToString("yyyy-MM-dd"), "Time:" + DateTime.Now.ToString("HH:mm:ss"), (int)receiptLineWidth) });
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(null, null, (int)receiptLineWidth) });

                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(null, null, (int)receiptLineWidth) });

                // A batch without issuer totals still prints its header lines and, for Z, its
                // Settlement Approved line.
                if (batch.IssuerTotals != null)
                {
                    reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("Totals Per Issuer", (int)receiptLineWidth), TextSize = TextSize.LARGE, TextWeight = TextWeight.BOLD });

                    foreach (var issue in batch.IssuerTotals)
                    {
                        reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(issue.IssuerName, null, (int)receiptLineWidth), TextSize = TextSize.LARGE, TextWeight = TextWeight.BOLD });
                        // Count is formatted with "0", so it prints as a whole number, for example
                        // 12. The amount column is built by FormatAmount.
                        reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Sale", issue.Sale.Count.ToString("0"), FormatAmount(issue.Sale, currSymbol), (int)receiptLineWidth) });
                        reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Void Sale", issue.VoidSale.Count.ToString("0"), FormatAmount(issue.VoidSale, currSymbol), (int)receiptLineWidth) });
                        reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Refund", issue.Refund.Count.ToString("0"), FormatAmount(issue.Refund, currSymbol), (int)receiptLineWidth) });
                        reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Void Refund", issue.VoidRefund.Count.ToString("0"), FormatAmount(issue.VoidRefund, currSymbol), (int)receiptLineWidth) });
                        // The separator is always 40 dashes, whatever the configured line width.
                        reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(new string('-', 40), null, (int)receiptLineWidth) });
                        reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Total", issue.Grand.Count.ToString("0"), FormatAmount(issue.Grand, currSymbol), (int)receiptLineWidth), TextSize = TextSize.LARGE, TextWeight = TextWeight.BOLD });

                        reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(null, null, (int)receiptLineWidth) });
                    }
                }

                // This sits inside the batch loop, so a Z report with two batches prints
                // Settlement Approved twice.
                if (type == "Z")
                {
                    reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("Settlement Approved", (int)receiptLineWidth), TextSize = TextSize.LARGE, TextWeight = TextWeight.BOLD });
                    reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(null, null, (int)receiptLineWidth) });
                }
            }
            // Only GrandTotals is checked for null, so Grand itself must be present. The grand
            // section uses Grand's own currency symbol, not a batch's.
            if (apexResponse.Grand.GrandTotals != null)
            {
                var currSymbol = apexResponse.Grand.CurrSymbol;
                var grandtotal = apexResponse.Grand.GrandTotals;
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("Grand Totals", (int)receiptLineWidth), TextSize = TextSize.LARGE, TextWeight = TextWeight.BOLD });

                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Sale", grandtotal.Sale.Count.ToString("0"), FormatAmount(grandtotal.Sale, currSymbol), (int)receiptLineWidth) });
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Void Sale", grandtotal.VoidSale.Count.ToString("0"), FormatAmount(grandtotal.VoidSale, currSymbol), (int)receiptLineWidth) });
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Refund", grandtotal.Refund.Count.ToString("0"), FormatAmount(grandtotal.Refund, currSymbol), (int)receiptLineWidth) });
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Void Refund", grandtotal.VoidRefund.Count.ToString("0"), FormatAmount(grandtotal.VoidRefund, currSymbol), (int)receiptLineWidth) });
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(new string('-', 40), null, (int)receiptLineWidth) });
                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Total", grandtotal.Grand.Count.ToString("0"), FormatAmount(grandtotal.Grand, currSymbol), (int)receiptLineWidth), TextSize = TextSize.LARGE, TextWeight = TextWeight.BOLD });

                reportReceipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(null, null, (int)receiptLineWidth) });
            }

            return reportReceipt;
        }

        /// <summary>
        /// Null parts are replaced with empty strings. ApexAdditionalId.ToString then decides how
        /// RRN and invoice id are combined into the stored text.
        /// </summary>
        private static string GetAdditionalId(string rrn, string posInvoiceNumber)
        {
            var objAdditionalData = new ApexAdditionalId()
            {
                RRN = rrn ?? string.Empty,
                InvoiceId = posInvoiceNumber ?? string.Empty
            };
            return objAdditionalData.ToString();
        }

        /// <summary>
        /// Dp sets the number of decimals. For example, Dp 2, Sign "-", Amount 12.5 and currency
        /// "$" give "-12.50 $". ToString uses the current culture, so the decimal separator follows
        /// the machine's settings.
        /// </summary>
        private static string FormatAmount(TransactionInfo transactionDetail, string currency)
        {
            var displayFormat = "F" + transactionDetail.Dp;
            return transactionDetail.Sign + transactionDetail.Amount.ToString(displayFormat) + " " + currency;
        }

    }
}
