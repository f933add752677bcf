/*
 * Turns JSON HTTP responses from the terminal service into POS domain objects: transaction
 * results, order query results and X or Z report receipts. Each Parse*PostResponse method
 * deserializes the outer envelope and then deserializes its nested Data string a second time into
 * ParsedData. The Process* and HandleError methods read ParsedData, so they expect a parse that
 * found a non-empty Data string. Integer status codes pass through small private switch helpers
 * that give the result code, authorization status, transaction type, tender type and message.
 * Customer and merchant receipts are built 40 characters wide. The logger is the only state the
 * class holds.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.PrisaRex.Responses;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Globalization;

namespace MelveDex.Plugin.PrisaRex
{
    internal class ResponseHandler : IResponseHandler
    {
        /// <summary>
        /// Used for every logged response, for unknown report item types and for parse warnings; it
        /// is set once in the constructor and never replaced.
        /// </summary>
        readonly IPluginLogger _pluginLogger;

        public ResponseHandler(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public StartTransaction ParseTransactionPostResponse(IRestResponse response)
        {
            // The envelope's Data property is itself a JSON string, so it needs a second
            // deserialization into TransactionData. When Data is null or empty, ParsedData is left
            // as the envelope type leaves it.
            StartTransaction transactionResponse = JsonConvert.DeserializeObject<StartTransaction>(response.Content);

            if (!String.IsNullOrEmpty(transactionResponse.Data))
            {
                transactionResponse.ParsedData = JsonConvert.DeserializeObject<TransactionData>(transactionResponse.Data);
            }
            _pluginLogger.Log(LoggingLevel.INFO, "Transaction Response: " + transactionResponse?.ToString());
            return transactionResponse;
        }

        /// <summary>
        /// Callers that poll repeatedly can pass logResponse false to keep each poll out of the
        /// INFO log. The two-step parse is the same as for a transaction.
        /// </summary>
        public QueryOrder ParseQueryOrderPostResponse(IRestResponse response, bool logResponse = true)
        {
            QueryOrder queryResponse = JsonConvert.DeserializeObject<QueryOrder>(response.Content);

            if (!String.IsNullOrEmpty(queryResponse.Data))
            {
                queryResponse.ParsedData = JsonConvert.DeserializeObject<QueryOrderData>(queryResponse.Data);
            }
            if (logResponse)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Query Order Response: " + queryResponse?.ToString());
            }
            
            return queryResponse;
        }


        public Report ParseReportPostResponse(IRestResponse response)
        {
            // Same two-step parse as the other responses, into ReportData; ProcessReportResponse
            // later reads ParsedData.ReportItems from it.
            Report reportResponse = JsonConvert.DeserializeObject<Report>(response.Content);

            if (!String.IsNullOrEmpty(reportResponse.Data))
            {
                reportResponse.ParsedData = JsonConvert.DeserializeObject<ReportData>(reportResponse.Data);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "XReport Response: " + reportResponse?.ToString());
            return reportResponse;
        }


        /// <summary>
        /// Returns true in two cases: the service answered with code "0" but the terminal reports
        /// "offline", or the code is anything other than "0". Only a code of "0" with the terminal
        /// not offline gives false. HandleError uses the same IsOffline test to choose its message.
        /// </summary>
        public bool ProcessTransactionRequestStatus(StartTransaction transactionResponse)
        {
            if (IsOffline(transactionResponse))
            {
                return true;
            }
            
            return transactionResponse.Code != "0";
        }


        public bool ProcessXReportRequestStatus(Report xReportResponse)
        {
            // A null Data string gives true before the code is looked at. An empty string skips
            // this check because it is not null, and then the result depends on Code alone.
            if (xReportResponse.Data == null)
            {
                return true;
            }

            return xReportResponse.Code != "0";
        }
               

        public TransactionResponse HandleError(StartTransaction transactionResponse, Requests.StartTransaction requestBody, BaseRequest baseRequest)
        {
            // The error response is built from the outgoing request and not from the reply. The
            // amount and currency come from the request body, the timestamp is the local time of
            // this call, and the type comes from the request's TransType through
            // GetTransactionType, so 1 maps to Purchase.
            TransactionResponse response = new TransactionResponse(baseRequest)
            {
                ResultCode = ResultCode.Error,
                AmountBreakdown = { TotalAmount = requestBody.OrderAmount,
                                     CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(requestBody.PriceCurrency)},
                Ids = { TransactionDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")},
                AuthorizationStatus = AuthorizationStatus.Cancelled,
                TransactionType = GetTransactionType(requestBody.TransType),
            };

            // When the terminal is offline the message reports its online status taken from
            // ParsedData. In every other case the service's own Msg text is passed through
            // unchanged.
            if (IsOffline(transactionResponse))
            {
                response.EftMessage = "Terminal status is "+ transactionResponse.ParsedData.TerminalOnlineStatus;
            }
            else
            {
                response.EftMessage = transactionResponse.Msg;
            }
            
            return response;
        }


        public TransactionResponse ProcessPollResults(QueryOrder queryResponse, Domain.EFT.TransactionType transType, BaseRequest baseRequest = null)
        {
            // With a baseRequest the response starts from that request. The merchant order number
            // below only fills TransactionId when nothing has set it yet.
            TransactionResponse transactionResponse = baseRequest != null ? new TransactionResponse(baseRequest) : new TransactionResponse();

            // The result code, message and authorization status all come from the same
            // TransStatus. For example, status 3 gives ResultCode Success, the message
            // "Transaction Cancelled" and AuthorizationStatus Cancelled. Status 0 gives Error, an
            // empty message and Pending.
            transactionResponse.ResultCode = GetResultCode(queryResponse.ParsedData.TransStatus);
            transactionResponse.EftMessage = GetEftMessage(queryResponse.ParsedData.TransStatus);

            transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(queryResponse.ParsedData.PriceCurrency);
           
            if (String.IsNullOrEmpty(transactionResponse.Ids.TransactionId))
            {
                transactionResponse.Ids.TransactionId = queryResponse.ParsedData.MerchantOrderNo;
            }
                       
            transactionResponse.Ids.EFTTransactionId = queryResponse.ParsedData.TransNo;
            transactionResponse.AuthorizationStatus = GetAuthStatus(queryResponse.ParsedData.TransStatus);
            transactionResponse.TransactionType = transType;

            // Status 2 means approved (see GetAuthStatus). Only then are the end time, amount and
            // card fields read. decimal.Parse uses the invariant culture and throws on a null or
            // malformed TransAmount.
            if (queryResponse.ParsedData.TransStatus == 2)
            {
                transactionResponse.Ids.TransactionDateTime = ConvertDateTimeFormat(queryResponse.ParsedData.TransEndTime);
                transactionResponse.AmountBreakdown.TotalAmount = decimal.Parse(queryResponse.ParsedData.TransAmount, CultureInfo.InvariantCulture);
                transactionResponse.CardDetails.CardNumber = queryResponse.ParsedData.PayUserAccountId;
                transactionResponse.CardDetails.CardIssuer = queryResponse.ParsedData.PayMethodId;
                transactionResponse.TenderType = GetTenderType(queryResponse.ParsedData.PayScenario); 
            }

            // Both receipts use the same width. The 40 is passed into GetCustomerReceipt and
            // GetMerchantReceipt, which also default to 40.
            int maxCharsInLine = 40;

            transactionResponse.CustomerReceipt = GetCustomerReceipt(queryResponse.ParsedData, maxCharsInLine);
            transactionResponse.MerchantReceipt = GetMerchantReceipt(queryResponse.ParsedData, maxCharsInLine);

            return transactionResponse;
        }


        public Receipt ProcessReportResponse(Report report, string reportType)
        {
            Receipt receipt = new Receipt();

            // Only the exact string "X_Report" selects XReport; any other value, including null,
            // is treated as a Z report. The reportType string is printed unchanged on the first
            // line.
            receipt.ReceiptType = reportType == "X_Report" ? ReceiptType.XReport : ReceiptType.ZReport;

            decimal totalPurchaseAmount = 0;
            decimal totalRefundAmount = 0;
            decimal totalVoidAmount = 0;
            int totalPurchaseTransactions = 0;
            int totalRefundTransactions = 0;
            int totalVoidTransactions = 0;

            // With no report items every total stays at zero, and the receipt still prints all
            // eight lines.
            if (report.ParsedData.ReportItems != null)
            {
                foreach (var item in report.ParsedData.ReportItems)
                {
                    string transType = item.TransType;
                    string totalTransAmount = item.TotalTransAmount;
                    string totalNum = item.TotalNum;

                    // The type codes match GetTransactionType: "1" purchase, "2" void, "3" refund.
                    // For example, purchase items of "10.50" with count "2" and "4.00" with count
                    // "1" add up to 14.50 across 3 transactions. Items of any other type are
                    // logged and left out of every total.
                    switch (transType)
                    {
                        case "1":
                            totalPurchaseAmount += decimal.Parse(totalTransAmount, CultureInfo.InvariantCulture);
                            totalPurchaseTransactions += int.Parse(totalNum);
                            break;
                        case "3":
                            totalRefundAmount += decimal.Parse(totalTransAmount, CultureInfo.InvariantCulture);
                            totalRefundTransactions += int.Parse(totalNum);
                            break;
                        case "2":
                            totalVoidAmount += decimal.Parse(totalTransAmount, CultureInfo.InvariantCulture);
                            totalVoidTransactions += int.Parse(totalNum);
                            break;
                        default:
                            _pluginLogger.Log(LoggingLevel.INFO, "Unknown transaction type: " + transType);
                            break;
                    }
                }
            }


            int maxCharsInLine = 40;

            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Report type:", reportType, maxCharsInLine) });
            // This timestamp is the local time when the receipt is built; nothing in the report
            // data is used for it.
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Datetime:", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), maxCharsInLine) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Total Purchase Amount:", totalPurchaseAmount.ToString("0.00"), maxCharsInLine) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Purchase Transactions:", totalPurchaseTransactions.ToString(), maxCharsInLine) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Total Refund Amount:", totalRefundAmount.ToString("0.00"), maxCharsInLine) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Refund Transactions:", totalRefundTransactions.ToString(), maxCharsInLine) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Total Void Amount:", totalVoidAmount.ToString("0.00"), maxCharsInLine) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Void Transactions:", totalVoidTransactions.ToString(), maxCharsInLine) });            

            // The whole receipt is written to the DEBUG log before it is returned.
            _pluginLogger.Log(LoggingLevel.DEBUG, receipt.PrettyPrint());

            return receipt;
        }
        

        public TransactionResponse ProcessQueryResult(QueryOrder queryResult, Domain.EFT.TransactionType transactionType)
        {
            try
            {
                // Unlike ProcessPollResults, no base request is used here. Ids.TransactionId stays
                // at whatever the new response holds, and only a cancelled purchase gets an
                // EftMessage.
                TransactionResponse response = new TransactionResponse();
                var queryOrdersRes = queryResult.ParsedData;
                
                response.ResultCode = GetResultCode(queryOrdersRes.TransStatus);

                response.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(queryOrdersRes.PriceCurrency);
                response.Ids.EFTTransactionId = queryOrdersRes.TransNo;
                response.TransactionType = transactionType;

                // Date, card number, amount and authorization status are filled only for
                // purchases. For any other type, AuthorizationStatus keeps its initial value even
                // though the receipts below still print a status text derived from TransStatus.
                if (transactionType == Domain.EFT.TransactionType.Purchase)
                {
                    response.Ids.TransactionDateTime = ConvertDateTimeFormat(queryOrdersRes.TransEndTime);
                    response.CardDetails.CardNumber = queryOrdersRes.PayUserAccountId;
                    // This path reads PaidAmount, while ProcessPollResults reads TransAmount.
                    response.AmountBreakdown.TotalAmount = decimal.Parse(queryOrdersRes.PaidAmount, CultureInfo.InvariantCulture);
                    response.AuthorizationStatus = GetAuthStatus(queryOrdersRes.TransStatus);

                    if (response.AuthorizationStatus == AuthorizationStatus.Cancelled)
                    {
                        response.EftMessage = "Cancel - Success";
                    }

                    if (response.AuthorizationStatus == AuthorizationStatus.Approved)
                    {
                        response.CardDetails.CardIssuer = queryOrdersRes.PayMethodId;
                        response.TenderType = GetTenderType(queryOrdersRes.PayScenario);
                    }

                }


                int maxCharsInLine = 40;

                response.CustomerReceipt = GetCustomerReceipt(queryResult.ParsedData, maxCharsInLine);
                response.MerchantReceipt = GetMerchantReceipt(queryResult.ParsedData, maxCharsInLine);

                return response;

            }
            catch (Exception ex) {
                // Any exception in the block above, such as a parse failure or missing ParsedData,
                // is logged along with the query result and rethrown as an EFTException with the
                // original exception attached.
                _pluginLogger.Log(LoggingLevel.ERROR, "Received unknown response from the device, got:\n"+queryResult);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not parse the request", ex);
            }
        }
        

        /// <summary>
        /// Statuses 1, 2 and 3 all map to Success, even though GetAuthStatus reads 1 as Declined
        /// and 3 as Cancelled. Status 0, null and every other value, including 9, map to Error.
        /// </summary>
        ResultCode GetResultCode(int? code)
        {
            switch (code)
            {
                case 1:
                case 2:
                case 3:
                    return ResultCode.Success;
                case 0:
                default:
                    return ResultCode.Error;
            }
        }


        /// <summary>
        /// Only these two PayScenario strings are recognised; the match is exact and
        /// case-sensitive, and anything else, including null, gives Unknown.
        /// </summary>
        TenderType GetTenderType(string PayScenario)
        {
            switch (PayScenario)
            {
                case "SWIPE_CARD":
                    return TenderType.Credit;
                case "SCANQR_PAY":
                    return TenderType.QR;
                default:
                    return TenderType.Unknown;
            }
        }

        /// <summary>
        /// This is the single mapping from terminal status to authorization state. Receipts print
        /// its name, and ProcessPollResults treats status 2 (Approved) as the cue to fill in
        /// payment details.
        /// </summary>
        AuthorizationStatus GetAuthStatus(int? code)
        {
            switch (code)
            {
                case 0:
                    return AuthorizationStatus.Pending;
                case 1:
                    return AuthorizationStatus.Declined;
                case 2:
                    return AuthorizationStatus.Approved;
                case 3:
                    return AuthorizationStatus.Cancelled;
                default:
                    return AuthorizationStatus.None;
            }
        }

        TransactionType GetTransactionType(int? type)
        {
            switch (type)
            {
                case 1:
                    return TransactionType.Purchase;
                case 2:
                    return TransactionType.Void;
                case 3:
                    return TransactionType.Refund;
                default:
                    return TransactionType.Unknown;
            }
        }
        /// <summary>
        /// Only closed and cancelled statuses produce text; every other status, including success,
        /// gives an empty message.
        /// </summary>
        string GetEftMessage(int? transStaus)
        {
            switch (transStaus)
            {
                case 1:
                    return "Transaction Closed";
                case 3:
                    return "Transaction Cancelled";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds the receipt lines from top to bottom. Lines that hold payment details appear only
        /// when TransStatus is 2, and some of them also need TransType to be present. A
        /// non-successful result therefore still prints the status line, the total, the transaction
        /// number and the copy label.
        /// </summary>
        Receipt GetCustomerReceipt(BaseTransactionResponse paymentResult, int width = 40)
        {
            var receipt = new Receipt();

            long MID = 0;
            long TID = 0;
            long RRN = 0;

            if (paymentResult.TransStatus == 2) // This block only executes if the transaction has been successful.
            {
                // MID, TID and RRN stay at zero when PayChannelTransNo cannot be split, so a
                // successful receipt can print "0/0" and an RRN of 0.
                var transNos = SplitPayChannelTransNo(paymentResult.PayChannelTransNo);
                MID = transNos.MID; TID = transNos.TID; RRN = transNos.RRN;

                receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("MID/TID:", $"{MID.ToString()}/{TID.ToString()}", width) });
            }

            if (paymentResult.TransType != null)
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal SN:", paymentResult.TerminalSn, width) });
            }

            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
            // An empty label puts the status name, such as Approved or Cancelled, on its own line
            // between two separator rules.
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", GetAuthStatus(paymentResult.TransStatus).ToString(), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });

            if (paymentResult.TransType != null && paymentResult.TransStatus == 2) // This block only executes if the transaction has been successful.
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(paymentResult.PayMethodId, "", width) });
            }

            if (paymentResult.TransType != null && paymentResult.TransStatus == 2) // This block only executes if the transaction has been successful.
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", paymentResult.PayUserAccountId, width) });              
            }

            if (paymentResult.TransType != null)
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("TRX Type:", GetTransactionType(paymentResult.TransType).ToString(), width) });
            }

            // The amount string is printed as the service sent it, followed by the currency code
            // from the response. It is not reformatted to two decimals the way report totals are.
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Total:", paymentResult.TransAmount + " " + paymentResult.PriceCurrency, width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });

            if (paymentResult.TransType != null && paymentResult.TransStatus == 2) // This block only executes if the transaction has been successful.
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Date:", ConvertDateTimeFormat(paymentResult.TransEndTime), width) });
            }

            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("TRX No:", paymentResult.TransNo, width) });

            if (paymentResult.TransStatus == 2) // This block only executes if the transaction has been successful.
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("RRN:", RRN.ToString(), width) });

            }

            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Client Copy", "", width) });


            return receipt;
        }
        /// <summary>
        /// Line for line the same as GetCustomerReceipt, except that the closing label reads
        /// "Merchant Copy". A change to one layout has to be made in both methods.
        /// </summary>
        Receipt GetMerchantReceipt(BaseTransactionResponse paymentResult, int width = 40)
        {
            var receipt = new Receipt();

            long MID = 0;
            long TID = 0;
            long RRN = 0;

            if (paymentResult.TransStatus == 2)// This block only executes if the transaction has been successful.
            {
                // The trans-number split is the same one used for the customer copy, so both
                // receipts show the same MID, TID and RRN.
                var transNos = SplitPayChannelTransNo(paymentResult.PayChannelTransNo);
                MID = transNos.MID; TID = transNos.TID; RRN = transNos.RRN;

                receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("MID/TID:", $"{MID.ToString()}/{TID.ToString()}", width) });
            }

            if (paymentResult.TransType != null)
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal SN:", paymentResult.TerminalSn, width) });
            }

            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
            // Shows the same status line as the customer copy, produced by GetAuthStatus from the
            // same TransStatus.
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", GetAuthStatus(paymentResult.TransStatus).ToString(), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });

            if (paymentResult.TransType != null && paymentResult.TransStatus == 2) // This block only executes if the transaction has been successful.
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(paymentResult.PayMethodId, "", width) });
            }

            if (paymentResult.TransType != null && paymentResult.TransStatus == 2) // This block only executes if the transaction has been successful.
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", paymentResult.PayUserAccountId, width) });
            }

            if (paymentResult.TransType != null)
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("TRX Type:", GetTransactionType(paymentResult.TransType).ToString(), width) });
            }

            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Total:", paymentResult.TransAmount + " " + paymentResult.PriceCurrency, width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });

            if (paymentResult.TransType != null && paymentResult.TransStatus == 2) // This block only executes if the transaction has been successful.
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Date:", ConvertDateTimeFormat(paymentResult.TransEndTime), width) });
            }

            // The transaction number is printed whatever the status is, so a failed or cancelled
            // result still carries a reference.
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("TRX No:", paymentResult.TransNo, width) });

            if (paymentResult.TransStatus == 2)
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("RRN:", RRN.ToString(), width) });
            }

            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Merchant Copy", "", width) });


            return receipt;
        }

        string ConvertDateTimeFormat(string inputDate)
        {
            DateTime result;
            // DateTimeStyles.None gives an Unspecified kind, and ToLocalTime treats Unspecified as
            // UTC. The terminal time is therefore read as UTC, moved into the machine's local zone
            // and rewritten as dd/MM/yyyy HH:mm:ss.
            if (DateTime.TryParseExact(inputDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");
            }

            // When parsing fails, including on null, the raw text is returned with "(UTC+00:00)"
            // added so the reader still sees the zone in which the value was given.
            return inputDate + "(UTC+00:00)";
        }

        (long MID, long TID, long RRN) SplitPayChannelTransNo(string input)
        {
            long MID = 0;
            long TID = 0;
            long RRN = 0;
            // The input is split only when it is exactly 35 characters long; null or any other
            // length returns three zeros. The first 8 characters are skipped, and 7 + 8 + 12
            // digits fill the remaining 27.
            if (input?.Length == 35)
            {
                try
                {
                    // The fields are parsed in order, so if the TID slice is not numeric, MID
                    // keeps its parsed value while TID and RRN stay zero. The warning log records
                    // the raw input.
                    MID = long.Parse(input.Substring(8, 7));
                    TID = long.Parse(input.Substring(15, 8));
                    RRN = long.Parse(input.Substring(23, 12));
                }
                catch (Exception ex)
                {
                    _pluginLogger.Log(LoggingLevel.WARNING, "Failed to parse PayChannelTransNo, got: " + input + "\n" + ex.ToString());
                }
            }
            return (MID, TID, RRN);
        }

        bool IsOffline(StartTransaction transactionResponse)
        {
            // Both parts must hold: the service accepted the request (code "0"), and the nested
            // data reports the terminal as exactly "offline". The check reads ParsedData, so it
            // needs a parsed Data string.
            return transactionResponse.Code == "0" && transactionResponse.ParsedData.TerminalOnlineStatus == "offline";
        }

        /// <summary>
        /// Gives readable text for each status. Unlike the other mappings, it knows status 9, and
        /// status 0 is described as in progress rather than as an error.
        /// </summary>
        public string ParseTransactionStatus(int? transStatus)
        {
            switch (transStatus)
            {
                case 0:
                    return "Paying or Refunding";
                case 1:
                    return "Transaction Closed";
                case 2:
                    return "Transaction Successful";
                case 3:
                    return "Transaction Cancelled";
                case 9:
                    return "Order Created";
                default:
                    return "Transaction status is unknown";
            }
        }
    }
}
