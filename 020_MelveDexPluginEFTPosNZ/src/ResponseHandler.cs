/*
 * Turns terminal reply text into domain responses. Each public parser first calls
 * ProcessBaseResponse, which strips control characters, splits on commas and turns ERR replies
 * into an EFTException. The parser then reads fields by fixed position, with field 1 holding the
 * type code that picks the branch. Purchase, refund and verify replies become TransactionResponse
 * objects in NZD, with receipts from CreateReceipt and a status from GetAuthStatus. Settlement
 * replies become a ReportResponse of Z-report lines, and cash-out purchases reuse the refund
 * parser.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.EFTPosNZ
{
    class ResponseHandler
    {
        /// <summary>
        /// Handles three shapes: CSH, SIG, and everything else. SIG is a signature prompt with its
        /// text in field 3 and a merchant receipt in field 4. Every other type code is parsed as a
        /// final purchase.
        /// </summary>
        public static TransactionResponse ProcessPurchaseResponse(string response, PurchaseRequest purchaseRequest, PluginLogger pluginLogger)
        {
            TransactionResponse transactionResponse = new TransactionResponse(purchaseRequest);
            string[] responseValues = ProcessBaseResponse(response, pluginLogger);
            if (responseValues[1] == "CSH") //cash out
            {
                // A cash-out reply is read with the refund field layout. The Refund type and REF
                // id set there are then overwritten, and the single amount becomes both the total
                // and the cashback.
                TransactionResponse refundResponse = ProcessRefundResponse(response, purchaseRequest, pluginLogger);
                refundResponse.AmountBreakdown.CashbackAmount = refundResponse.AmountBreakdown.TotalAmount;
                refundResponse.TransactionType = TransactionType.Purchase;
                refundResponse.Ids.AdditionalId = "CSH";
                return refundResponse;
            }
            else if (responseValues[1] == "SIG") //signature required
            {
                transactionResponse.Ids.TransactionId = responseValues[0];
                transactionResponse.Ids.EFTTransactionId = responseValues[0];
                transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCode.NZD;
                transactionResponse.TransactionType = TransactionType.Purchase;
                transactionResponse.MerchantReceipt = CreateReceipt(responseValues[4], ReceiptType.Merchant);
                transactionResponse.Ids.AdditionalId = "PUR";
                transactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                transactionResponse.ResultCode = ResultCode.SignatureVerificationNeeded;
                transactionResponse.VerificationInfo = new List<Verification>()
                {
                    new Verification
                    {
                        DataType = DataType.Bool,
                        VerificationType = VerificationType.Signature,
                        DisplayText = responseValues[3],
                    }
                };
                return transactionResponse;
            }
            else
            {
                // The warning does not stop parsing. The indexing below reaches field 13, so a
                // reply with fewer than 14 fields throws IndexOutOfRangeException.
                if (responseValues.Length < 16)
                {
                    pluginLogger.Log(LoggingLevel.WARNING, "Response contained " + responseValues.Length + " substrings after splitting. Expecting 16");
                }
                transactionResponse.Ids.TransactionId = responseValues[0];
                transactionResponse.Ids.EFTTransactionId = responseValues[0];
                transactionResponse.AmountBreakdown.CashbackAmount = AmountService.ParseAmount(responseValues[4]);
                // Field 3 is the purchase part and field 4 the cashback, so the total adds them
                // back. Example: if they parse to 60.00 and 20.00, cashback is 20.00 and total is
                // 80.00, matching a request built from total 80 and cashback 20.
                transactionResponse.AmountBreakdown.TotalAmount = AmountService.ParseAmount(responseValues[3]) + transactionResponse.AmountBreakdown.CashbackAmount;;
                transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCode.NZD;
                transactionResponse.AuthorizationStatus = GetAuthStatus(responseValues[5], pluginLogger);
                transactionResponse.EftMessage = responseValues[6];
                transactionResponse.CardDetails.CardNumber = responseValues[9];
                transactionResponse.MerchantReceipt = CreateReceipt(responseValues[11], ReceiptType.Merchant);
                transactionResponse.CustomerReceipt = CreateReceipt(responseValues[12], ReceiptType.Customer);
                transactionResponse.CardDetails.CardIssuer = responseValues[13];
                transactionResponse.TransactionType = TransactionType.Purchase;
                transactionResponse.Ids.AdditionalId = "PUR";

                return transactionResponse;
            }
            
        }

        /// <summary>
        /// A refund reply has no cashback field. Its status, message, card number and issuer
        /// therefore sit one position earlier than in a purchase reply (fields 4, 5, 8 and 12), and
        /// the customer receipt (field 10) comes before the merchant receipt (field 11). Fields up
        /// to 12 are read, so fewer than 13 throws IndexOutOfRangeException. A SIG reply instead
        /// keeps the receipt from field 4 as a customer receipt.
        /// </summary>
        public static TransactionResponse ProcessRefundResponse(string response, BaseRequest refundRequest, PluginLogger pluginLogger)
        {
            TransactionResponse transactionResponse = new TransactionResponse(refundRequest);
            string[] responseValues = ProcessBaseResponse(response, pluginLogger);
            if (responseValues[1] == "SIG") //signature required
            {
                transactionResponse.Ids.TransactionId = responseValues[0];
                transactionResponse.Ids.EFTTransactionId = responseValues[0];
                transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCode.NZD;
                transactionResponse.TransactionType = TransactionType.Refund;
                transactionResponse.CustomerReceipt = CreateReceipt(responseValues[4], ReceiptType.Customer);
                transactionResponse.Ids.AdditionalId = "REF";
                transactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                transactionResponse.ResultCode = ResultCode.SignatureVerificationNeeded;
                transactionResponse.VerificationInfo = new List<Verification>()
                {
                    new Verification
                    {
                        DataType = DataType.Bool,
                        VerificationType = VerificationType.Signature,
                        DisplayText = responseValues[3],
                    }
                };
                return transactionResponse;
            }
            else
            {
                if (responseValues.Length < 15)
                {
                    pluginLogger.Log(LoggingLevel.WARNING, "Response contained " + responseValues.Length + " substrings after splitting. Expecting 15");
                }
                transactionResponse.Ids.TransactionId = responseValues[0];
                transactionResponse.Ids.EFTTransactionId = responseValues[0];
                transactionResponse.Ids.AdditionalId = responseValues[2];
                transactionResponse.AmountBreakdown.TotalAmount = AmountService.ParseAmount(responseValues[3]);
                transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCode.NZD;
                transactionResponse.AuthorizationStatus = GetAuthStatus(responseValues[4], pluginLogger);
                transactionResponse.EftMessage = responseValues[5];
                transactionResponse.CardDetails.CardNumber = responseValues[8];
                transactionResponse.MerchantReceipt = CreateReceipt(responseValues[11], ReceiptType.Merchant);
                transactionResponse.CustomerReceipt = CreateReceipt(responseValues[10], ReceiptType.Customer);
                transactionResponse.CardDetails.CardIssuer = responseValues[12];
                transactionResponse.TransactionType = TransactionType.Refund;
                transactionResponse.Ids.AdditionalId = "REF";
                return transactionResponse;
            }
        }
        /// <summary>
        /// The ZReport type is set before the check, so a reply that is not approved or has no
        /// receipt text still returns an empty Z-report receipt. Field 3 is always read, and field
        /// 5 only when field 3 is "00". A shorter reply throws IndexOutOfRangeException.
        /// </summary>
        public static ReportResponse ProcessReportResponse(string response, PluginLogger pluginLogger)
        {
            ReportResponse reportResponse = new ReportResponse();
            string[] responseValues = ProcessBaseResponse(response, pluginLogger);
            reportResponse.Receipt.ReceiptType = ReceiptType.ZReport;
            if (responseValues[3] != "00" || responseValues[5].Length < 1) //ResultCode is not "Approved"(00) or there is no 5th substring which should include the Z/TOTAL receipt. 
            {
                return reportResponse;
            }
            // Splitting on '\r' and '\n' separately leaves an empty line for each CRLF pair.
            // Example: "A\r\nB" yields "A", "" and "B", and all three are added.
            var receiptLines = responseValues[5].Split(new char[] { '\r', '\n' });
            foreach (var line in receiptLines)
            {
                ReceiptLine receiptline = new ReceiptLine();
                receiptline.Line = line;
                reportResponse.Receipt.Lines.Add(receiptline);
            }
            return reportResponse;
        }

        /// <summary>
        /// Any type code other than PUR, including REF, CSH and SIG, is parsed as a refund. The
        /// reply passes through ProcessBaseResponse here and again inside the chosen parser, so an
        /// ERR reply throws before routing.
        /// </summary>
        public static TransactionResponse ProcessVerifyResponse(string response, PluginLogger pluginLogger)
        {
            string[] responseValues = ProcessBaseResponse(response, pluginLogger);
            if (responseValues[1] == "PUR")
            {
                return ProcessPurchaseResponse(response, new PurchaseRequest(), pluginLogger);
            }
            else
            {
                return ProcessRefundResponse(response, new RefundRequest(), pluginLogger);
            }
        }

        /// <summary>
        /// Null, empty or one-character text gives a default Receipt built without the requested
        /// type. Other text is split only on CRLF, so a lone '\n' stays inside a line. Example:
        /// "A\r\nB\r\n" yields "A", "B" and a final empty line.
        /// </summary>
        private static Receipt CreateReceipt(string receipt, ReceiptType type)
        {
            if (string.IsNullOrEmpty(receipt) || receipt.Length < 2)
            {
                return new Receipt();
            }
            Receipt rec = new Receipt(type);
            var receiptLines = receipt.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (var line in receiptLines)
            {
                rec.Lines.Add(new ReceiptLine() { Line = line });
            }
            return rec;
        }

        /// <summary>
        /// On return the array has at least two fields, and field 1 is never ERR because
        /// HandleError always throws. Control characters are removed wherever they occur. The
        /// trailing LRC character is removed only if it is one of those characters; otherwise it
        /// stays at the end of the last field.
        /// </summary>
        private static string[] ProcessBaseResponse(string response, PluginLogger pluginLogger)
        {
            if (string.IsNullOrEmpty(response))
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Null sent from terminal");
                throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Terminal returned empty response");
            }
            response = RemoveControlCharacters(response);
            var responseArr = response.Split(',');
            if (responseArr.Length < 2)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Malformed response sent from terminal: " + response);
                throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Terminal returned malformed response");
            }
            if (responseArr[1] == "ERR")
            {
                HandleError(responseArr, pluginLogger);
            }
            return responseArr;
        }

        /// <summary>
        /// Always throws. Fewer than five fields, or a code in field 3 other than "02" or "08",
        /// gives UnexpectedResultReceived. The codes "02" and "08" log field 4 and throw with error
        /// code Unknown, each with its own message.
        /// </summary>
        private static void HandleError(string[] response, PluginLogger pluginLogger)
        {
            if (response.Length < 5)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Unknown error sent from terminal: " + string.Join(",", response));
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "Unknown error sent from terminal");
            }

            switch (response[3])
            {
                case "02":
                    pluginLogger.Log(LoggingLevel.ERROR, "Invalid Request (e.g. formatting or unexpected/unsupported request), error: " + response[4]);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Invalid Request");

                case "08":
                    pluginLogger.Log(LoggingLevel.ERROR, "Same reference used for different transactiontype, error: " + response[4]);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Invalid Reference");
                default:
                    pluginLogger.Log(LoggingLevel.ERROR, "Unknown error sent from terminal: " + string.Join(",", response));
                    throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "Unknown error sent from terminal");
            }


        }

        /// <summary>
        /// Removes every occurrence of STX, ETX, ENQ, NAK and ACK, including any inside receipt
        /// text. NUL, CR and LF are kept, so line breaks reach CreateReceipt and the report split.
        /// </summary>
        private static string RemoveControlCharacters(string str)
        {
            List<char> ControlCharactersToRemove = new List<char>();
            ControlCharactersToRemove.Add(ControlCharacter.STX);
            ControlCharactersToRemove.Add(ControlCharacter.ETX);
            ControlCharactersToRemove.Add(ControlCharacter.ENQ);
            ControlCharactersToRemove.Add(ControlCharacter.NAK);
            ControlCharactersToRemove.Add(ControlCharacter.ACK);
            foreach (char character in ControlCharactersToRemove)
            {
                str = str.Replace(character.ToString(), string.Empty);
            }
            return str;
        }

        /// <summary>
        /// Three codes ("01", "03", "83") all map to Declined. Any unlisted code, empty text
        /// included, is logged and gives None instead of throwing, so the parse still completes.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(string status, PluginLogger pluginLogger)
        {
            switch (status)
            {
                case "00":
                    return AuthorizationStatus.Approved;
                case "01":
                    return AuthorizationStatus.Declined;
                case "03":
                    return AuthorizationStatus.Declined;
                case "04":
                    return AuthorizationStatus.Pending;
                case "83":
                    return AuthorizationStatus.Declined;
                default:
                    pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse AuthorizationStatus: " + status);
                    return AuthorizationStatus.None;
            }
        }

    }
}
