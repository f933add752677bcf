/*
 * Converts the terminal's ST_TRANS structure into domain responses and interprets each return code
 * of the terminal's execution loop. ParseResponse handles one return code per call. For waiting
 * states it resets the timeout and edits stTrans by reference. For a finish code it calls
 * ProcessTransactionResponse, for a user cancel it builds a cancelled response, and it sends every
 * other code to CheckForError, which throws. ProcessTransactionResponse fills ids, card data,
 * amounts and statuses, then builds receipts through GetReceipt for normal sales or
 * GetReportReceipt for end-of-day; both turn slip lines into receipt lines with GetReceiptLine.
 * GetAdditionalId packs identifiers into a SybenoIDPAdditionalId string, which
 * RequestHandler.GetOriginalData later parses back to describe the original transaction of a
 * refund or void.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Text;

namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    /// <summary>
    /// Handles the response object from the terminal and returns an EFT usable object
    /// </summary>
    internal class ResponseHandler
    {
        /// <summary>
        /// Processes the terminal's response
        /// </summary>
        /// <param name="stTrans">The response sent from the terminal</param>
        /// <param name="pluginLogger"></param>
        /// <param name="isFromEOD"></param>
        /// <returns></returns>
        public static TransactionResponse ProcessTransactionResponse(ST_TRANS stTrans, PluginLogger pluginLogger, bool isFromEOD = false)
        {
            // The short path is taken only for an end-of-day call whose TransactionResult is 0. A
            // non-end-of-day result of 0 continues below and GetAuthStatus reports it as Declined.
            bool isRetryResponse = isFromEOD && stTrans.TransactionResult == 0;

            if (isRetryResponse)
            {
                pluginLogger.Log(Domain.LoggingLevel.INFO, "Creating EOD retry response");
                // Only the transaction id and batch are copied, with Success and Pending. No
                // amounts, card data, EFT message or receipts are set here.
                var retryResponse = new TransactionResponse()
                {
                    Ids =
                    {
                        TransactionId = stTrans.szTransUniqueID,
                        BatchNumber = stTrans.szBatch
                    },
                    ResultCode = ResultCode.Success,
                    AuthorizationStatus = AuthorizationStatus.Pending
                };

                return retryResponse;
            }


            pluginLogger.Log(Domain.LoggingLevel.INFO, "Processing TransactionResponse");
            var response = new TransactionResponse()
            {
                Ids =
                {
                    TransactionId = stTrans.szTransUniqueID,
                    EFTTransactionId = stTrans.szStan,
                    AdditionalId = GetAdditionalId(stTrans),
                    BatchNumber = stTrans.szBatch,

                },
                CardDetails =
                {
                    CardNumber = stTrans.szPan,
                    CardIssuer = stTrans.AuthorizedBankBkmID.ToString(),
                }
            };

            // The terminal sends amounts in minor units. The decimal cast keeps the fraction, so
            // 12345 becomes 123.45 instead of being cut to 123.
            decimal totalAmount = (decimal)stTrans.Amount / 100;
            // If the terminal reports zero but AmountReceivedFromPOS is set, that value is used
            // instead. For example, Amount 0 with AmountReceivedFromPOS 5000 gives 50.00.
            if (totalAmount == 0 && stTrans.AmountReceivedFromPOS > 0)
            {
                totalAmount = (decimal)stTrans.AmountReceivedFromPOS / 100;
            }
            
            response.AmountBreakdown.TotalAmount = totalAmount;

            // The point count is copied as it is, without the division by 100 applied to the money
            // amounts.
            response.AmountBreakdown.PointAmount = stTrans.stPoint.Count;
            response.AmountBreakdown.CurrencyCode = (CurrencyCode)stTrans.TransCurrency;
            response.EftMessage = stTrans.szBankAppResponseDesc;
            response.AuthorizationStatus = GetAuthStatus(stTrans);
            response.VerificationMethod = GetVerificationMethod(stTrans);

            // For end-of-day the report slip goes into the merchant receipt and the customer
            // receipt stays empty.
            response.MerchantReceipt = isFromEOD
                    ? GetReportReceipt(stTrans, pluginLogger)
                    : GetReceipt(stTrans, ReceiptType.Merchant, pluginLogger);

            response.CustomerReceipt = isFromEOD
                ? new Receipt(ReceiptType.Customer)
                : GetReceipt(stTrans, ReceiptType.Customer, pluginLogger);

            return response;
        }

        private static Receipt GetReceipt(ST_TRANS trans, ReceiptType type, PluginLogger pluginLogger)
        {
            pluginLogger.Log(Domain.LoggingLevel.INFO, $"Processing {type} receipt");
            var receipt = new Receipt(type);
            // Slip lines carry a ticket type: 0x01 is taken for the customer copy and 0x02 for the
            // merchant copy. Lines with any other ticket type appear in neither receipt.
            byte ticketType = (type == ReceiptType.Customer) ? (byte)0x01 : (byte)0x02;


            // A response without slip data still produces an empty receipt of the requested type
            // rather than null.
            if (trans.stPrintInfo.LineData == null)
            {
                return receipt;
            }

            // Every element of LineData is examined here, whereas GetReportReceipt reads only the
            // first SlipLineCount entries.
            foreach (var line in trans.stPrintInfo.LineData)
            {
                if (line.TicketType == ticketType)
                {
                    var receiptLine = GetReceiptLine(line);
                    receipt.Lines.Add(receiptLine);
                }
            }

            return receipt;
        }

        private static Receipt GetReportReceipt(ST_TRANS trans, PluginLogger pluginLogger)
        {
            pluginLogger.Log(Domain.LoggingLevel.INFO, "Processing report slip for bank: " + trans.ForceBankBkmID);

            var receipt = new Receipt();

            // The same width is used for the centred status text and the dashed closing separator.
            // The bank header pads the id to three digits, so 7 prints as 007, followed by the
            // label from GetBankName.
            var lineWidth = trans.stPrintInfo.SmallFontCharCount;
            // First line with title indicating bank name
            receipt.Lines.Add(new ReceiptLine() { Line = "EOD BANK : " + trans.ForceBankBkmID.ToString("D3") + "-" + GetBankName(trans.ForceBankBkmID)});

            // Only a TransactionResult of 1 prints the report lines. Any other value gives the EOD
            // UNSUCCESSFUL line.
            if (trans.TransactionResult == 1)
            {
                // If line count is 0 or there is one line with no text, it means that EOD has already been done for this bank
                if (trans.stPrintInfo.SlipLineCount == 0 || (trans.stPrintInfo.SlipLineCount == 1 && trans.stPrintInfo.LineData[0].szLine == "" &&
                        trans.stPrintInfo.LineData[0].LineProperty == 0x04))
                {
                    // A report with no lines, or with a single empty line whose LineProperty is
                    // exactly 0x04, is shown as one centred NO EOD REPORT line.
                    receipt.Lines.Add(new ReceiptLine(){Line = Core.ReceiptService.AlignLine("", "NO EOD REPORT", "", lineWidth)});
                    
                }
                else
                {
                    // add lines from ST_TRANS 
                    for (int i = 0; i < trans.stPrintInfo.SlipLineCount; i++)
                    {
                        // Only the first SlipLineCount entries are copied; any entries past that
                        // count are ignored.
                        var receiptLine = GetReceiptLine(trans.stPrintInfo.LineData[i]);
                        receipt.Lines.Add(receiptLine);
                    }
                }
            }
            else
            {
                // Any TransactionResult other than 1, including 0, ends up here.
                receipt.Lines.Add(new ReceiptLine() { Line = Core.ReceiptService.AlignLine("", "EOD UNSUCCESSFUL", "", lineWidth) });
            }

            // The separator and blank line close every report slip, whatever the outcome. This
            // keeps slips for several banks apart when GetReportResponse joins them.
            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', lineWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = "" });

            return receipt;
        }

        /// <summary>
        /// LineProperty bits are checked in a fixed priority: 0x08 (logo) first, then 0x02 (empty),
        /// then the printed case. So a value of 0x09 is treated as a logo line, and its bold bit is
        /// never looked at.
        /// </summary>
        private static ReceiptLine GetReceiptLine(ST_PRINT_SLIP_LINE stLine)
        {
            var line = new ReceiptLine();

            // Logo lines keep the slip text behind a label prefix, and their size and weight are
            // not set.
            if ((stLine.LineProperty & 0x08) > 0) // If line type is logo
            {
                line.Line = "LOGO LINE : " + stLine.szLine;
            }
            else if ((stLine.LineProperty & 0x02) > 0) // If line is empty
            {
                line.Line = "";
            }
            else // If line is printed on paper
            {
                if ((stLine.LineProperty & 0x01) > 0) // If line is bold
                {
                    line.TextWeight = TextWeight.BOLD;

                    if (stLine.LineFormat == 0x01)
                    {
                        line.TextSize = TextSize.MEDIUM;
                    }
                    else if (stLine.LineFormat == 0x02)
                    {
                        line.TextSize = TextSize.SMALL;
                    }
                    else
                    {
                        line.TextSize = TextSize.LARGE;
                    }
                }
                else // If line is not bold
                {
                    if (stLine.LineFormat == 0x01)
                    {
                        line.TextSize = TextSize.MEDIUM;
                    }
                    else if (stLine.LineFormat == 0x02)
                    {
                        line.TextSize = TextSize.LARGE;
                    }
                    else
                    {
                        line.TextSize = TextSize.SMALL;
                    }
                }

                // Text is copied only for printed lines. The empty case always yields "", even
                // when szLine holds text.
                line.Line = stLine.szLine;
            }

            return line;
        }

        public static TransactionResponse GetFailedZReportResponse(ushort bank, int receiptWidth, PluginLogger pluginLogger)
        {
            // Create response since if Report Response is failed, MERCHANT_RECEIPT is empty 
            var response = new TransactionResponse();
            response.MerchantReceipt.Lines = new List<ReceiptLine>();
            response.MerchantReceipt.Lines.Add(new ReceiptLine() { Line = Core.ReceiptService.AlignLine("", "Z REPORT FAILED FOR BANK: " + bank, "", receiptWidth)});
            response.MerchantReceipt.Lines.Add(new ReceiptLine() { Line = new string('-', receiptWidth) });
            response.MerchantReceipt.Lines.Add(new ReceiptLine());

            // The finished receipt text is logged only at TRACE level.
            pluginLogger.Log(Domain.LoggingLevel.TRACE, response.MerchantReceipt.GetReceiptText());

            return response;
        }



        /// <summary>
        /// Maps the numeric bank id to the label printed in the end-of-day header. Any id not
        /// listed in the switch prints as UNKNOWN.
        /// </summary>
        private static string GetBankName(ushort bank)
        {
            switch (bank)
            {
                case 10:
                    return "ZİRAATBANK";
                case 12:
                    return "HALKBANK";
                case 15:
                    return "VAKIF"; 
                case 17:
                    return "CITIBANK";
                case 32:
                    return "TEB";
                case 46:
                    return "AKBANK";
                case 62:
                    return "GARANTI";
                case 64:
                    return "ISBANK";
                case 67:
                    return "YKB";
                case 111:
                    return "FINANS";
                case 123:
                    return "HSBC";
                case 134:
                    return "DENIZBANK";
                case 143:
                    return "AKTIFBANK";
                case 206:
                    return "TFKB";
                case 59:
                    return "SEKER";
                case 124:
                    return "ABank";
                case 901:
                    return "MAS";
                case 1067:
                    return "YKB METRO";
                case 3072: 
                    return "!HALKBANK";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// A code of 0 returns quietly; any other code is logged with the terminal's own text and
        /// then always throws. Two codes get their own error kinds, busy device and card read
        /// failure, and every other code throws an Unknown EFTException carrying the terminal text.
        /// </summary>
        public static void CheckForError(uint retcode, PluginLogger pluginLogger)
        {
            if (retcode != 0x00000000)
            {
                string errText = GetErrorText(retcode);
                pluginLogger.Log(Domain.LoggingLevel.ERROR, errText);

                if (retcode == 0x0000F010)
                {
                    throw new EAException(EAException.EAErrorCode.DeviceIsBusy, "Terminal is busy");
                }

                if (retcode == 0x00005001)
                {
                    throw new EFTException(EFTException.EFTErrorCode.CardError, "Could not read card");
                }

                throw new EFTException(EFTException.EFTErrorCode.Unknown, errText);
            }
        }

        /// <summary>
        /// The native call fills a fixed 200-byte buffer. The bytes are decoded as UTF-8 and NUL
        /// characters are trimmed from both ends, which removes the unused tail of the buffer.
        /// </summary>
        public static string GetErrorText(uint retCode)
        {
            byte[] errCode = new byte[200];
            ImpProDLL.Imp_GetErrorMessage(retCode, errCode);
            string text = Encoding.UTF8.GetString(errCode).Trim('\0');
            errCode = null;

            return text;
        }

        /// <summary>
        /// Gathers the identifiers that a later refund or void needs and serialises them through
        /// SybenoIDPAdditionalId.ToString.
        /// </summary>
        private static string GetAdditionalId(ST_TRANS trans)
        {
            var additionalIds = new MelveDex.Plugin.Sybeno.Turkey.IDP.COM.SybenoIDPAdditionalId();
            // Null strings from the terminal are stored as empty strings.
            additionalIds.AuthNumber = trans.szAuthorizationNumber ?? string.Empty;
            additionalIds.TransRefCode = trans.szTransReferenceCode ?? string.Empty;
            additionalIds.RRN = trans.szRRN ?? string.Empty;

            // if parse to int fails, set it default available value
            try
            {
                // The fallback values, 0x01 for TransType and 0xFF for SubTransType, match the
                // defaults RequestHandler.GetOriginalData uses when it reads these fields back.
                additionalIds.TransType = Convert.ToInt32(trans.TransType);
            }
            catch (Exception ex)
            {
                additionalIds.TransType = 0x01;
            }

            // if parse to int fails, set it default available value
            try
            {
                additionalIds.SubTransType = Convert.ToInt32(trans.SubTransType);
            }
            catch (Exception ex) // default value is value of SubTransType not exist yet
            {
                additionalIds.SubTransType = 0xFF;
            }

            additionalIds.BankId = trans.AuthorizedBankBkmID;
            // Batch, Stan and TransUniqueID come from the nested original-transaction data, while
            // the response Ids use the top-level szBatch and szStan.
            additionalIds.Batch = trans.stOriginalTransData.szBatch;
            additionalIds.Stan = trans.stOriginalTransData.szStan;
            additionalIds.TransactionDate = trans.szTransactionDateTime;
            additionalIds.MerchantId = trans.szMerchantID;
            additionalIds.TerminalId = trans.szTerminalID;
            additionalIds.TransUniqueID = trans.stOriginalTransData.szTransUniqueID;
            additionalIds.InstallmentCount = trans.InstallmentCount;
            // Both amounts stay in raw minor units. GetOriginalData copies them back into
            // ST_ORIGINAL_TRANS_DATA without any scaling.
            additionalIds.Amount = trans.Amount;
            additionalIds.AuthorizedAmount = trans.AuthorizedAmount;

            return additionalIds.ToString();
        }

        /// <summary>
        /// Only a TransactionResult of 1 counts as approved; every other value, including 0, is
        /// reported as declined.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(ST_TRANS stTrans)
        {
            if (stTrans.TransactionResult == 1)
            {
                return AuthorizationStatus.Approved;
            }
            else
            {
                return AuthorizationStatus.Declined;
            }
        }

        /// <summary>
        /// CardInputType 0x01 to 0x04 map to fixed verification methods, and any other value gives
        /// Unknown.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(ST_TRANS stTrans)
        {
            switch (stTrans.CardInputType)
            {
                case 0x01:
                    return EFTVerificationMethod.OnlinePIN;
                case 0x02:
                    return EFTVerificationMethod.MagneticStripe;
                case 0x03:
                    return EFTVerificationMethod.CNP;
                case 0x04:
                    return EFTVerificationMethod.None;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Turns the terminal's current step code into a fixed uppercase label for logs and the
        /// progress callback. Codes not listed give UNKNOWN STEP, so the result is never empty.
        /// </summary>
        public static string GetProgressUpdate(ST_TRANS stTrans)
        {
            string returnText = "";

            switch (stTrans.PosTransStepInfo)
            {
                case (uint)ImpPosTransStep.STEP_CLESS_SUCCESS_READ:
                    returnText += "CLESS SUCCESS READ";
                    break;
                case (uint)ImpPosTransStep.STEP_CHIP_NOT_READ_OR_REMOVE_CARD:
                    returnText += "CHIP NOT READ OR REMOVE CARD";
                    break;
                case (uint)ImpPosTransStep.STEP_MAGSTRIPE_READ:
                    returnText += "MAGSTRIPE READ";
                    break;
                case (uint)ImpPosTransStep.STEP_CARD_MUST_BE_REMOVED:
                    returnText += "CARD MUST BE REMOVED";
                    break;
                case (uint)ImpPosTransStep.STEP_CARD_REMOVED:
                    returnText += "CARD REMOVED";
                    break;
                case (uint)ImpPosTransStep.STEP_CARD_IN_CHIP_READER:
                    returnText += "CARD IN CHIP READER";
                    break;
                case (uint)ImpPosTransStep.STEP_CLESS_READ_ERROR:
                    returnText += "CLESS READ ERROR";
                    break;
                case (uint)ImpPosTransStep.STEP_REMOVE_CARD_FOR_FALLBACK:
                    returnText += "REMOVE CARD FOR FALLBACK";
                    break;
                case (uint)ImpPosTransStep.STEP_WAITING_CARD_READ:
                    returnText += "WAITING CARD READ";
                    break;
                case (uint)ImpPosTransStep.STEP_PIN_IS_REQUESTED:
                    returnText += "PIN IS REQUESTED";
                    break;
                case (uint)ImpPosTransStep.STEP_PIN_IS_WRONG:
                    returnText += "PIN IS WRONG";
                    break;
                case (uint)ImpPosTransStep.STEP_PIN_IS_BYPASSED:
                    returnText += "PIN IS BYPASSED";
                    break;
                case (uint)ImpPosTransStep.STEP_PIN_IS_SUCCESS:
                    returnText += "PIN IS SUCCESS";
                    break;
                case (uint)ImpPosTransStep.STEP_PIN_IS_BLOCKED:
                    returnText += "PIN IS BLOCKED";
                    break;
                case (uint)ImpPosTransStep.STEP_PIN_RETRY:
                    returnText += "PIN RETRY";
                    break;
                case (uint)ImpPosTransStep.STEP_PIN_LAST_RETRY:
                    returnText += "PIN LAST RETRY";
                    break;
                case (uint)ImpPosTransStep.STEP_PIN_END:
                    returnText += "PIN END";
                    break;
                case (uint)ImpPosTransStep.STEP_TRANS_GO_ONLINE:
                    returnText += "TRANS GO ONLINE";
                    break;

                default:
                    returnText += "UNKNOWN STEP";
                    break;
            }

            return returnText;
        }

        /// <summary>
        /// Handles one return code from the terminal loop. The response stays null for every
        /// waiting state, which means the transaction has not ended. stTrans and TimeOut are
        /// changed by reference so the next loop call sends back the edited structure.
        /// </summary>
        internal static void ParseResponse(uint retCode, ref ST_TRANS stTrans, ref uint TimeOut, EFTProgressUpdate progressUpdate, bool IsFromEOD, out TransactionResponse response, PluginLogger pluginLogger)
        {
            pluginLogger.Log(Domain.LoggingLevel.INFO, $"Parsing execution loop response");
            response = null;
            switch (retCode)
            {
                case (uint)ImpExecuteRetCode.TRAN_STATUS_BANK_SELECTION_NEEDED:
                    pluginLogger.Log(Domain.LoggingLevel.TRACE, "TRAN_STATUS_BANK_SELECTION_NEEDED");
                    // 90000 is set as the timeout for each waiting state that changes it. The
                    // waiting-next-message state leaves TimeOut unchanged.
                    TimeOut = 90000;
                    break;

                case (uint)ImpExecuteRetCode.TRAN_STATUS_INFO_REQUEST:
                    pluginLogger.Log(Domain.LoggingLevel.TRACE, "TRAN_STATUS_INFO_REQUEST");

                    // When the bank-selection card input type is 0x08, the timeout is doubled to
                    // 180000.
                    if (stTrans.stBankSelectionInfo.CardInputType == 0x08)
                    {
                        TimeOut = 180000;
                    }
                    else
                    {
                        TimeOut = 90000;
                    }

                    // The loop starts at CurrentInfoRequest, so a later call continues where the
                    // last one stopped. Point-type entries are filled with their MinUsable value.
                    // The first entry of any other type gets Used set to 0 and stops the loop, and
                    // CurrentInfoRequest is left pointing at it.
                    for (; stTrans.stInfoRequest.CurrentInfoRequest < stTrans.stInfoRequest.InfoRequestCount; stTrans.stInfoRequest.CurrentInfoRequest++)
                    {
                        if (stTrans.stInfoRequest.InfoList[stTrans.stInfoRequest.CurrentInfoRequest].InfoType == (byte)ImpInfoType.INFO_TYPE_APP_POINT)
                        {
                            stTrans.stInfoRequest.InfoList[stTrans.stInfoRequest.CurrentInfoRequest].Used = stTrans.stInfoRequest.InfoList[stTrans.stInfoRequest.CurrentInfoRequest].MinUsable;
                        }
                        else
                        {
                            stTrans.stInfoRequest.InfoList[stTrans.stInfoRequest.CurrentInfoRequest].Used = 0;
                            // Break because other information requests need user interaction and after response information receive ProcessPendingTransaction method will be called
                            break;
                        }
                    }

                    // For point purchases in either automatic scenario, the Used values of all
                    // requests are added up. For example, 3000 plus 2000 against an Amount of 4000
                    // gives 5000, which is enough, so the type becomes point-only and Amount is
                    // unchanged. Against an Amount of 8000 without partial-point support, the type
                    // becomes point-only and Amount drops to 5000. With partial support, both stay
                    // as they are.
                    if (stTrans.TransType == (byte)ImpTransType.TRANS_TYPE_PURCHASE_POINT)
                    {
                        if (stTrans.PointUsageScenario == (byte)ImpPointUsageScenario.AUTO_USE_ALL_POINT ||
                            stTrans.PointUsageScenario == (byte)ImpPointUsageScenario.AUTO_USE_POINT_OR_FALLBACK)
                        {
                            uint totalPointAmount = 0;

                            // The index is a byte, so it can count only up to 255.
                            for (byte i = 0; i < stTrans.stInfoRequest.InfoRequestCount; i++)
                            {
                                totalPointAmount += stTrans.stInfoRequest.InfoList[i].Used;
                            }

                            if (totalPointAmount > 0)
                            {
                                if (totalPointAmount >= stTrans.Amount)
                                {
                                    stTrans.TransType = (byte)ImpTransType.TRANS_TYPE_POINT_ONLY;
                                }
                                else
                                {
                                    if (stTrans.stInfoRequest.IsAppPartialPointSupport == false)
                                    {
                                        stTrans.TransType = (byte)ImpTransType.TRANS_TYPE_POINT_ONLY;
                                        stTrans.Amount = totalPointAmount;
                                    }
                                }
                            }
                        }
                    }
                    break;

                case (uint)ImpExecuteRetCode.TRAN_STATUS_SLIP_INFO_RECEIVED:
                    pluginLogger.Log(Domain.LoggingLevel.TRACE, "TRAN_STATUS_SLIP_INFO_RECEIVED");
                    TimeOut = 90000;
                    break;

                case (uint)ImpExecuteRetCode.TRAN_STATUS_STEP_INFO_RECEIVED:
                    pluginLogger.Log(Domain.LoggingLevel.TRACE, "TRAN_STATUS_STEP_INFO_RECEIVED");
                    TimeOut = 90000;
                    // The label is computed twice, once for the log and once for the optional
                    // progress callback, which is skipped when null.
                    pluginLogger.Log(Domain.LoggingLevel.TRACE, GetProgressUpdate(stTrans));
                    progressUpdate?.Invoke(GetProgressUpdate(stTrans));
                    break;

                case (uint)ImpExecuteRetCode.TRAN_STATUS_TRANS_APPROVAL_REQUEST:
                    pluginLogger.Log(Domain.LoggingLevel.TRACE, "TRAN_STATUS_TRANS_APPROVAL_REQUEST");
                    TimeOut = 90000;
                    // IsEcrAccepted is set to 0x8000 on the structure sent back to the terminal.
                    // No user prompt or check happens here.
                    stTrans.IsEcrAccepted = 0x8000;
                    break;

                case (uint)ImpExecuteRetCode.TRAN_STATUS_WAITING_NEXT_MESSAGE:
                    pluginLogger.Log(Domain.LoggingLevel.TRACE, "TRAN_STATUS_WAITING_NEXT_MESSAGE");
                    break;

                // A plain 0 return code is handled the same way as a finish status.
                case 0:
                case (uint)ImpExecuteRetCode.TRAN_STATUS_FINISH:
                    pluginLogger.Log(Domain.LoggingLevel.TRACE, "TRAN_STATUS_FINISH | TRAN_RESULT_OK");
                    response = ProcessTransactionResponse(stTrans, pluginLogger, IsFromEOD);
                    break;

                case (uint)ImpRespCode.ERR_MSP_USER_CANCEL:
                    pluginLogger.Log(Domain.LoggingLevel.TRACE, "USER CANCEL");
                    // The cancelled response carries the terminal's error text and the request
                    // amount converted from minor units. Its ResultCode is Error.
                    TransactionResponse canc = new TransactionResponse();
                    canc.AuthorizationStatus = AuthorizationStatus.Cancelled;
                    canc.Ids.TransactionId = stTrans.szTransUniqueID;
                    canc.ResultCode = ResultCode.Error;
                    canc.EftMessage = GetErrorText(retCode);
                    canc.AmountBreakdown.TotalAmount = (decimal)stTrans.Amount / 100;
                    response = canc;
                    break;

                default:
                    // The code reaching here is never 0, since 0 is handled above, so
                    // CheckForError always throws.
                    CheckForError(retCode, pluginLogger);
                    break;
            }
        }

        /// <summary>
        /// Gets the report response that will be returned by the method invocation
        /// </summary>
        /// <param name="reports">The list of receipts that have been received</param>
        /// <param name="type">The receipt type</param>
        /// <param name="pluginLogger"></param>
        /// <returns></returns>
        public static ReportResponse GetReportResponse(List<Receipt> reports, ReceiptType type, PluginLogger pluginLogger)
        {
            // Joins the lines of all collected receipts, in list order, into one receipt of the
            // given type. An empty list gives a receipt with no lines.
            pluginLogger.Log(Domain.LoggingLevel.INFO, "Processing report response");
            var response = new ReportResponse();
            response.Receipt.ReceiptType = type;

            foreach (var report in reports)
            {
                response.Receipt.Lines.AddRange(report.Lines);
            }

            return response;
        }
    }
}
