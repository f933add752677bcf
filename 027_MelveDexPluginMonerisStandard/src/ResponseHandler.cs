/*
 * Converts Moneris SDK responses into the platform's own response types: card transactions, stored
 * receipt text, batch close totals, encrypted card reads and gift card receipts. The transaction,
 * receipt and batch converters log their name on entry. They wrap any exception, including a null
 * Receipt inside a response, in an EFTException with UnableToProcessResponse. The private helpers
 * map Moneris codes to domain enums and reshape receipt text. Receipt line width is read from
 * settings on each access, so a changed setting takes effect on the next batch report without
 * rebuilding the handler. Gift card receipts arrive as ErnexReceipt objects and go through one
 * shared base parser before type-specific fields are added.
 */
using Moneris;
using System;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System.Linq;
using MelveDex.Core;
using System.Collections.Generic;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Moneris.Standard
{
    /// <summary>
    /// Holds only the settings service and the logger, so one instance can convert any number of
    /// responses in turn.
    /// </summary>
    internal class ResponseHandler : IResponseHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        /// <summary>
        /// Read from settings on every access rather than cached; the batch report reads it once
        /// per line it writes.
        /// </summary>
        private int receiptWidth
        {
            get
            {
                return _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            }
        }

        internal ResponseHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        //Handler method to convert the Moneris response object to MelveDex response object
        public TransactionResponse MonerisTransResponseToTransactionResponse(MonerisTransResponse monerisTransResponse, BaseRequest request)
        {
            // Logged at FATAL level so the entry marker appears whatever logging threshold is
            // configured.
            _pluginLogger.Log(LoggingLevel.FATAL, "Moneris.MonerisTransResponseToTransactionResponse");

            // Every step sits inside this try, so a null Receipt or a failing parse comes back to
            // the caller as an EFTException carrying the original exception text.
            try
            {
                //Create a new TransactionResponse
                TransactionResponse transactionResponse = new TransactionResponse(request);

                //Assign TransactionId
                transactionResponse.Ids.TransactionId = monerisTransResponse.Receipt.ReceiptId == null ? request.TransactionId : monerisTransResponse.Receipt.ReceiptId;

                //Assign EFT TransactionId
                if (request is VoidRequest)
                {
                    // For a void, a host reply without a TransId falls back to the EFT id of the
                    // transaction being voided; if OriginalIds is null the id ends up null.
                    transactionResponse.Ids.EFTTransactionId =
                        monerisTransResponse.Receipt.TransId == null ?
                        (request as VoidRequest).OriginalIds?.EFTTransactionId :
                        monerisTransResponse.Receipt.TransId;
                }
                else if (request is RefundRequest)
                {
                    // Refunds use the same fallback to the original transaction's EFT id.
                    transactionResponse.Ids.EFTTransactionId =
                        monerisTransResponse.Receipt.TransId == null ?
                        (request as RefundRequest).OriginalIds?.EFTTransactionId :
                        monerisTransResponse.Receipt.TransId;
                }
                else if (request is FinalizePreAuthRequest)
                {
                    // Completions of a pre-authorization also fall back to the pre-authorization's
                    // EFT id.
                    transactionResponse.Ids.EFTTransactionId =
                        monerisTransResponse.Receipt.TransId == null ?
                        (request as FinalizePreAuthRequest).OriginalIds?.EFTTransactionId :
                        monerisTransResponse.Receipt.TransId;
                }
                else
                {
                    // For any other request type a missing TransId leaves EFTTransactionId as the
                    // TransactionResponse constructor set it.
                    if (monerisTransResponse.Receipt.TransId != null)
                    {
                        transactionResponse.Ids.EFTTransactionId = monerisTransResponse.Receipt.TransId;
                    }
                }

                //Populate Authorization Status
                if (Int32.TryParse(monerisTransResponse.Receipt.ResponseCode, out int iflag) &&
                    string.IsNullOrEmpty(monerisTransResponse.Receipt.ErrorCode))
                {
                   // Reached only when ResponseCode is numeric and ErrorCode is null or empty. For
                   // example "027" parses to 27 and is Approved, while "050" parses to 50 and is
                   // Declined. A negative value or one above 999 matches neither branch, so
                   // AuthorizationStatus and EftMessage keep their defaults.
                   if (iflag >= 0 && iflag <= 49)
                    {
                        transactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
                        // The message uses the parsed integer, so leading zeros are dropped: "027"
                        // becomes "Response Code: 27".
                        transactionResponse.EftMessage = "Response Code: " + iflag;
                    }
                    else if (iflag >= 50 && iflag <= 999)
                    {
                        transactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                        transactionResponse.EftMessage = "Response Code: " + iflag;
                    }
                }
                else
                {
                    // Reached when ResponseCode is not an integer or an ErrorCode is present.
                    // Codes 400 and 401 count as cancelled, and 154, 607 and 608 as declined. Any
                    // other code, or no ErrorCode at all, gives None.
                    if (monerisTransResponse.Receipt.ErrorCode == "400" || monerisTransResponse.Receipt.ErrorCode == "401")
                        transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                    else if (monerisTransResponse.Receipt.ErrorCode == "154" ||
                        monerisTransResponse.Receipt.ErrorCode == "607" ||
                        monerisTransResponse.Receipt.ErrorCode == "608")
                        transactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                    else
                        transactionResponse.AuthorizationStatus = AuthorizationStatus.None;

                    // Empty unless ErrorCode parses as an integer; see GetEFTMessage.
                    transactionResponse.EftMessage = GetEFTMessage(monerisTransResponse.Receipt);
                }

                //Populate Result Code
                transactionResponse.ResultCode = monerisTransResponse.Receipt.Completed == "true" ? ResultCode.Success : ResultCode.Error;

                //Populate Amount
                var parsedTotalAmount = AmountService.ParseAmount(monerisTransResponse.Receipt.Amount);
                // Each amount below uses the parsed host value only when it is above zero;
                // otherwise the request's own amount is kept. For example an Amount of "0.00"
                // reports the request's TotalAmount.
                transactionResponse.AmountBreakdown = new AmountBreakdown();
                transactionResponse.AmountBreakdown.TotalAmount = parsedTotalAmount > 0 ? parsedTotalAmount : request.AmountBreakdown.TotalAmount;

                //Populate Tip Amount
                var parsedTipAmount = AmountService.ParseAmount(monerisTransResponse.Receipt.TipAmount);
                // Same rule as the total: a tip of zero from the host keeps the request's tip.
                transactionResponse.AmountBreakdown.TipAmount = parsedTipAmount > 0 ? parsedTipAmount : request.AmountBreakdown.TipAmount;

                //Populate Cash Back Amount
                var parsedCashbackAmount = AmountService.ParseAmount(monerisTransResponse.Receipt.EMVCashBackAmount);
                // Same rule for cashback, which is read from the EMV cashback field.
                transactionResponse.AmountBreakdown.CashbackAmount = parsedCashbackAmount > 0 ? parsedCashbackAmount : request.AmountBreakdown.CashbackAmount;

                //Populate Surcharge Amount
                var parsedSurchargeAmount = AmountService.ParseAmount(monerisTransResponse.Receipt.SurchargeAmount);
                // Same rule for the surcharge.
                transactionResponse.AmountBreakdown.SurchargeAmount = parsedSurchargeAmount > 0 ? parsedSurchargeAmount : request.AmountBreakdown.SurchargeAmount;

                //Populate Verification Method
                transactionResponse.VerificationMethod = GetVerificationMethod(monerisTransResponse.Receipt.CvmIndicator);

                //Populate Tender Type
                transactionResponse.TenderType = (monerisTransResponse.Receipt.CardType != null) ? GetCardType(monerisTransResponse.Receipt.CardType) : TenderType.Unknown;

                //Populate Transaction Type
                transactionResponse.TransactionType = GetTransactionType(monerisTransResponse.Receipt.TxnName);

                //Populate Card Details
                transactionResponse.CardDetails.CardNumber = monerisTransResponse.Receipt.Pan;
                // The issuer gets the raw card type string, while TenderType above came from the
                // trimmed value, so padding survives here.
                transactionResponse.CardDetails.CardIssuer = monerisTransResponse.Receipt.CardType;

                //Populate Transaction Date
                transactionResponse.Ids.TransactionDateTime = monerisTransResponse.Receipt.TransDate;

                // Currency always comes from the request, never from the host reply.
                transactionResponse.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;

                return transactionResponse;
            }
            catch (Exception ex)
            {
                // The inner exception's full ToString, stack included, goes into the message text.
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, string.Format("Moneris.MonerisTransResponseToTransactionResponse exception {0}", ex));
            }
        }

        //Handler method to convert the Moneris response object to MelveDex response object
        public TransactionResponse MonerisGetReceiptResponseToTransactionResponse(GetReceiptResponse getReceiptResponse, ReceiptType type)
        {
            // Logged at FATAL on entry, as in the transaction converter.
            _pluginLogger.Log(LoggingLevel.FATAL, "Moneris.MonerisGetReceiptResponseToTransactionResponse");

            // A null Receipt throws on the Completed check below and is rethrown as an
            // EFTException.
            try
            {
                //Create a new TransactionResponse
                TransactionResponse transactionResponse = new TransactionResponse();

                //Populate Result Code
                transactionResponse.ResultCode = getReceiptResponse.Receipt.Completed == "true" ? ResultCode.Success : ResultCode.Error;

                //Populate Transaction Type
                transactionResponse.TransactionType = GetTransactionType(getReceiptResponse.Receipt?.TxnName);

                //return response if receipt value is null
                if (getReceiptResponse.Receipt.Receipt == null)
                {
                    // With no receipt text, the response carries only ResultCode and
                    // TransactionType, and both receipts stay unset.
                    return transactionResponse;
                }

                //Populate Receipt
                if (type == ReceiptType.Merchant)
                {
                    // Only Merchant and Customer are handled; any other ReceiptType returns with
                    // no receipt attached.
                    transactionResponse.MerchantReceipt = CreateReceipt(type, getReceiptResponse);
                }
                else if (type == ReceiptType.Customer)
                {
                    transactionResponse.CustomerReceipt = CreateReceipt(type, getReceiptResponse);
                }

                return transactionResponse;
            }
            catch (Exception ex)
            {
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, string.Format("Moneris.MonerisTransResponseToTransactionResponse exception {0}", ex));
            }
        }

        //Handler method to convert the Moneris response object to MelveDex response object
        public ReportResponse MonerisBatchResponseToReportResponse(BatchResponse monerisBatchResponse, ReceiptType type)
        {
            // Builds a printable batch report: header details, host totals, then device totals,
            // with a blank line between each group.
            _pluginLogger.Log(LoggingLevel.FATAL, "Moneris.MonerisBatchResponseToReportResponse");

            try
            {
                // Passed by ref to every AlignLineAndCreateLine call, so ReceiptService
                // accumulates text into it across the whole report.
                string logData = string.Empty;
                ReportResponse reportResponse = new ReportResponse();
                // Each AlignLineAndCreateLine call returns the receipt with one more aligned label
                // and value line, and that result replaces the stored receipt. Call order is
                // therefore line order.
                reportResponse.Receipt = new Receipt(type);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Trans Date", monerisBatchResponse.Receipt.TransDate, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Trans Time", monerisBatchResponse.Receipt.TransTime, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Terminal Id", monerisBatchResponse.Receipt.TerminalId, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Trans. Type", monerisBatchResponse.Receipt.TxnName, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Batch Number", monerisBatchResponse.Receipt.BatchNumber, receiptWidth, reportResponse.Receipt, ref logData);

                // Blank line separating the header from the host totals.
                reportResponse.Receipt.Lines.Add(new ReceiptLine());

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Purchase Count", monerisBatchResponse.Receipt.HostPurchaseCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Purchase Total", monerisBatchResponse.Receipt.HostPurchaseTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Refund Count", monerisBatchResponse.Receipt.HostRefundCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Refund Total", monerisBatchResponse.Receipt.HostRefundTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Correction Count", monerisBatchResponse.Receipt.HostCorrectionCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Correction Total", monerisBatchResponse.Receipt.HostCorrectionTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Payment Count", monerisBatchResponse.Receipt.HostPaymentCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Payment Total", monerisBatchResponse.Receipt.HostPaymentTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Payment Correction Count", monerisBatchResponse.Receipt.HostPaymentCorrectionCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Payment Correction Total", monerisBatchResponse.Receipt.HostPaymentCorrectionTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Host Credit Count", monerisBatchResponse.Receipt.HostCreditCount, receiptWidth, reportResponse.Receipt, ref logData);

                // Blank line separating host totals from device totals.
                reportResponse.Receipt.Lines.Add(new ReceiptLine());

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Purchase Count", monerisBatchResponse.Receipt.DevicePurchaseCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Purchase Total", monerisBatchResponse.Receipt.DevicePurchaseTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Refund Count", monerisBatchResponse.Receipt.DeviceRefundCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Refund Total", monerisBatchResponse.Receipt.DeviceRefundTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Correction Count", monerisBatchResponse.Receipt.DeviceCorrectionCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Correction Total", monerisBatchResponse.Receipt.DeviceCorrectionTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Payment Count", monerisBatchResponse.Receipt.DevicePaymentCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Payment Total", monerisBatchResponse.Receipt.DevicePaymentTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Payment Correction Count", monerisBatchResponse.Receipt.DevicePaymentCorrectionCount, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Payment Correction Total", monerisBatchResponse.Receipt.DevicePaymentCorrectionTotal, receiptWidth, reportResponse.Receipt, ref logData);

                reportResponse.Receipt =
                        ReceiptService.AlignLineAndCreateLine("Device Credit Count", monerisBatchResponse.Receipt.DeviceCreditCount, receiptWidth, reportResponse.Receipt, ref logData);

                // Each finished report line is written to the INFO log.
                foreach (ReceiptLine item in reportResponse.Receipt.Lines)
                {
                    _pluginLogger.Log(LoggingLevel.INFO, item.Line);
                }
                return reportResponse;
            }
            catch (Exception ex)
            {
                // Any failure while building lines, such as a null batch Receipt, surfaces as an
                // EFTException.
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, string.Format("Moneris.MonerisBatchResponseToReportResponse exception {0}", ex));
            }
        }

        //Handler method to convert the Moneris response object to MelveDex response object
        public Dictionary<string, string> MonerisCardReadRespsoneToCardDataDictionary(CardReadResponse cardReadResponse)
        {
            // Track 1 is copied as is and may be null, while tracks 2 and 3 become "" when
            // missing. The keys are fixed, so no duplicate-key failure can occur. A null Receipt
            // throws here, because this method has no try block.
            Dictionary<string, string> cardDataDictionary = new Dictionary<string, string>()
            {
                { "EncryptedTrack1", cardReadResponse.Receipt.EncryptedTrack1 },
                { "EncryptedTrack2", cardReadResponse.Receipt.EncryptedTrack2 == null ? "" : cardReadResponse.Receipt.EncryptedTrack2 },
                { "EncryptedTrack3", cardReadResponse.Receipt.EncryptedTrack3 == null ? "" : cardReadResponse.Receipt.EncryptedTrack3 }
            };


            return cardDataDictionary;
        }

        /// <summary>
        /// Builds a TransactionResponse from a gift card receipt. Receipt text is delegated to the
        /// supplied parsing service, and this method sets the ids, amount, masked card number and
        /// status.
        /// </summary>
        public TransactionResponse GiftCardReceiptToTransactionResponse(ErnexReceipt receipt, IReceiptParsingService receiptParsingService, string transactionId, string totalAmount, TransactionType transactionType, CurrencyCode currencyCode)
        {
            // TotalAmount comes from the receipt's benefit value, not from the totalAmount
            // argument. That argument is only passed on to the receipt builders.
            TransactionResponse response = new TransactionResponse()
            {
                TransactionType = transactionType,
                TenderType = TenderType.GiftCard,
                VerificationMethod = EFTVerificationMethod.None,
                EftMessage = receipt.GetDisplayText(),
                AmountBreakdown = new AmountBreakdown()
                {
                    TotalAmount = AmountService.ParseAmount(receipt.GetBenefit()),
                    CurrencyCode = currencyCode
                },
                CardDetails = new CardDetails()
                {
                    CardNumber = GetMaskedPan(receipt)
                },
                Ids = new TransactionIdentification()
                {
                    TransactionId = receipt.GetReceiptId(),
                    EFTTransactionId = receipt.GetTxnNumber(),
                    AdditionalId = receipt.GetHostReferenceNum()
                }
            };

            // if gift card transaction is complete and responsecode is 0 or 000 then it will be considered as success
            if (receipt.GetComplete() == "true" && (receipt.GetResponseCode() == "000" || receipt.GetResponseCode() == "0"))
            {
                // Approval needs both a "true" completion flag and a response code of exactly
                // "000" or "0"; a code such as "00" is declined.
                response.AuthorizationStatus = AuthorizationStatus.Approved;
                response.ResultCode = ResultCode.Success;
            }
            else
            {
                response.AuthorizationStatus = AuthorizationStatus.Declined;
                response.ResultCode = ResultCode.Error;
            }

            // Purchases get purchase receipts, while refunds and voids share the void/refund
            // layout. Any other transaction type returns with no receipts.
            switch (transactionType)
            {
                case TransactionType.Purchase:
                    response.CustomerReceipt = receiptParsingService.GetPurchaseReceipt(receipt, ReceiptType.Customer, transactionId, totalAmount, currencyCode);
                    response.MerchantReceipt = receiptParsingService.GetPurchaseReceipt(receipt, ReceiptType.Merchant, transactionId, totalAmount, currencyCode);
                    break;
                case TransactionType.Refund:
                case TransactionType.Void:
                    response.CustomerReceipt = receiptParsingService.GetVoidRefundReceipt(receipt, ReceiptType.Customer, transactionId, totalAmount, currencyCode);
                    response.MerchantReceipt = receiptParsingService.GetVoidRefundReceipt(receipt, ReceiptType.Merchant, transactionId, totalAmount, currencyCode);
                    break;
                default:
                    break;
            }
            // The whole response, via its ToString, is logged at INFO before returning.
            _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
            return response;
        }

        /// <summary>
        /// Sends the receipt to the parser for its gift card transaction type. Activate and Deposit
        /// share one parser, and Init needs no receipt parsing service. Types not listed get only
        /// the base fields.
        /// </summary>
        public GiftCardResponse GiftCardReceiptToGiftCardResponse(ErnexReceipt receipt, GiftCardRequest giftCardRequest, GiftCardTransactionType giftCardTransType, IReceiptParsingService receiptParsingService)
        {
            switch (giftCardTransType)
            {
                case GiftCardTransactionType.Activate:
                case GiftCardTransactionType.Deposit:
                    return ParseGiftCardActivateResponse(receipt, giftCardRequest, giftCardTransType, receiptParsingService);
                case GiftCardTransactionType.Inquiry:
                    return ParseGiftCardInquiryResponse(receipt, giftCardRequest, giftCardTransType, receiptParsingService);
                case GiftCardTransactionType.Deactivate:
                    return ParseGiftCardDeactivateResponse(receipt, giftCardRequest, giftCardTransType, receiptParsingService);
                case GiftCardTransactionType.Init:
                    return ParseGiftCardInitResponse(receipt, giftCardRequest, giftCardTransType);
                default:
                    return ParseGiftCardBaseResponse(receipt, giftCardRequest, giftCardTransType);
            }
        }

        /// <summary>
        /// Maps the single-letter CVM indicator; null or any unlisted letter gives Unknown.
        /// </summary>
        private EFTVerificationMethod GetVerificationMethod(string cvmindicator)
        {
            switch (cvmindicator)
            {
                case "S":
                    return EFTVerificationMethod.Signature;
                case "P":
                    return EFTVerificationMethod.OnlinePIN;
                case "B":
                    return EFTVerificationMethod.OnlinePINAndSignature;
                case "M":
                    return EFTVerificationMethod.Mobile;
                case "N":
                    return EFTVerificationMethod.None;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Trims first, so "C1 " still maps to Credit. Only "P" and "C1" are recognized. The caller
        /// checks for null before calling.
        /// </summary>
        private TenderType GetCardType(string cardType)
        {
            switch (cardType.Trim())
            {
                case "P":
                    return TenderType.Debit;
                case "C1":
                    return TenderType.Credit;
                default:
                    return TenderType.Unknown;
            }
        }

        /// <summary>
        /// Lowercases first, so the match ignores case: "PurchaseCorrection" maps to Void. A null
        /// name gives Unknown through the null-conditional operator.
        /// </summary>
        private TransactionType GetTransactionType(string txnName)
        {
            switch (txnName?.ToLower())
            {
                case "purchase":
                    return TransactionType.Purchase;
                case "completion":
                    return TransactionType.FinalizePreAuth;
                case "refund":
                    return TransactionType.Refund;
                case "purchasecorrection":
                    return TransactionType.Void;
                case "preauth":
                    return TransactionType.PreAuth;
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Keeps only the masked PAN of the last card code returned, then appends every character
        /// from index 4 onward to twelve asterisks. For example "1234567890" gives
        /// "************567890". With no card codes, or a PAN of four characters or fewer, the
        /// result is just the twelve asterisks.
        /// </summary>
        private string GetMaskedPan(ErnexReceipt monerisReceipt)
        {
            string nonMaskedPan = "";
            foreach (string x in monerisReceipt.GetCardCodes())
            {
                nonMaskedPan = monerisReceipt.GetMaskedPan(x);
            }
            var lastThreeDigits = nonMaskedPan.Length > 4 ? nonMaskedPan.Substring(4) : string.Empty;
            return "************" + lastThreeDigits;
        }

        /// <summary>
        /// Splits the host's receipt text on CRLF and turns each piece into a ReceiptLine. Empty
        /// pieces stay as blank lines. Lines without a run of three spaces are printed at MEDIUM
        /// size, and lines with such a run have their first run shortened.
        /// </summary>
        private Receipt CreateReceipt(ReceiptType type, GetReceiptResponse monerisTransResponse)
        {
            Receipt receipt = new Receipt(type);

            foreach (var item in monerisTransResponse.Receipt.Receipt.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (string.IsNullOrEmpty(item))
                {
                    receipt.Lines.Add(new ReceiptLine()
                    {
                        Line = item
                    });
                }
                else
                {
                    // Copies characters until the copy first contains three spaces, so
                    // indexPastSpaceRun ends just after that run. For "Total   5.00" it stops at
                    // 8.
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    int indexPastSpaceRun = 0;
                    foreach (char c in item)
                    {
                        stringBuilder.Append(c);
                        if (stringBuilder.ToString().Contains("   "))
                        {
                            ++indexPastSpaceRun;
                            break;
                        }
                        ++indexPastSpaceRun;
                    }
                    // The index is reset per line, so a line without three spaces only walks its
                    // characters without any effect.
                    if (!item.Contains("   "))
                    {
                        receipt.Lines.Add(new ReceiptLine()
                        {
                            Line = item,
                            TextSize = TextSize.MEDIUM
                        });
                    }
                    else
                    {
                        // indexPastSpaceRun minus 3 is where the first three-space run starts, and
                        // two characters are removed there. "Total   5.00" becomes "Total 5.00", a
                        // four-space run keeps two spaces, and later runs are left untouched.
                        receipt.Lines.Add(new ReceiptLine()
                        {
                            Line = item.Remove(indexPastSpaceRun - 3, 2)
                        });
                    }
                    indexPastSpaceRun = 0;
                }
            }

            // The finished receipt text is written at TRACE level.
            _pluginLogger.Log(LoggingLevel.TRACE, receipt.GetReceiptText());
            return receipt;
        }

        //GetEFTMessage from MonerisTransBaseResponseReceipt
        private string GetEFTMessage(MonerisTransBaseResponseReceipt monerisReceipt)
        {
            // A null, empty or non-numeric ErrorCode gives an empty message; "607" gives "Error
            // Code: 607".
            if (!Int32.TryParse(monerisReceipt.ErrorCode, out int parsed))
            {
                return string.Empty;
            }

            return "Error Code: " + monerisReceipt.ErrorCode;
        }

        /// <summary>
        /// Adds to the base fields the initial balance as the available amount and the activation
        /// charge as the approved amount. Only a customer receipt is built.
        /// </summary>
        private GiftCardResponse ParseGiftCardActivateResponse(ErnexReceipt receipt, GiftCardRequest giftCardRequest, GiftCardTransactionType giftCardTransType, IReceiptParsingService receiptParsingService)
        {
            GiftCardResponse message = ParseGiftCardBaseResponse(receipt, giftCardRequest, giftCardTransType);
            message.AvailableAmount = AmountService.ParseAmount(receipt.GetInitialBalance());
            message.ApprovedAmount = AmountService.ParseAmount(receipt.GetActivationCharge());
            message.CustomerReceipt = receiptParsingService.GetActivationReceipt(receipt, ReceiptType.Customer, giftCardRequest.TransactionId, giftCardRequest.AmountBreakdown.CurrencyCode);
            _pluginLogger.Log(LoggingLevel.INFO, message.ToString());
            return message;
        }

        /// <summary>
        /// For a balance inquiry the available amount is the current balance, again with a customer
        /// receipt only.
        /// </summary>
        private GiftCardResponse ParseGiftCardInquiryResponse(ErnexReceipt receipt, GiftCardRequest giftCardRequest, GiftCardTransactionType giftCardTransType, IReceiptParsingService receiptParsingService)
        {
            GiftCardResponse message = ParseGiftCardBaseResponse(receipt, giftCardRequest, giftCardTransType);
            message.AvailableAmount = AmountService.ParseAmount(receipt.GetCurrentBalance());
            message.CustomerReceipt = receiptParsingService.GetInquiryReceipt(receipt, ReceiptType.Customer, giftCardRequest.AmountBreakdown.CurrencyCode);
            _pluginLogger.Log(LoggingLevel.INFO, message.ToString());
            return message;
        }

        /// <summary>
        /// For a deactivation the available amount is the remaining balance.
        /// </summary>
        private GiftCardResponse ParseGiftCardDeactivateResponse(ErnexReceipt receipt, GiftCardRequest giftCardRequest, GiftCardTransactionType giftCardTransType, IReceiptParsingService receiptParsingService)
        {
            GiftCardResponse message = ParseGiftCardBaseResponse(receipt, giftCardRequest, giftCardTransType);
            message.AvailableAmount = AmountService.ParseAmount(receipt.GetRemainingBalance());
            message.CustomerReceipt = receiptParsingService.GetDeactivationReceipt(receipt, ReceiptType.Customer, giftCardRequest.AmountBreakdown.CurrencyCode);
            _pluginLogger.Log(LoggingLevel.INFO, message.ToString());
            return message;
        }

        /// <summary>
        /// Init builds no receipt and overwrites the base message with the receipt's message text.
        /// </summary>
        private GiftCardResponse ParseGiftCardInitResponse(ErnexReceipt receipt, GiftCardRequest giftCardRequest, GiftCardTransactionType giftCardTransType)
        {
            GiftCardResponse message = ParseGiftCardBaseResponse(receipt, giftCardRequest, giftCardTransType);
            message.GiftCardMessage = receipt.GetMessage();
            _pluginLogger.Log(LoggingLevel.INFO, message.ToString());
            return message;
        }

        private GiftCardResponse ParseGiftCardBaseResponse(ErnexReceipt receipt, GiftCardRequest giftCardRequest, GiftCardTransactionType giftCardTransType)
        {
            // Shared by every gift card parser. Verification is always recorded as Swiped, and the
            // ids and display text come straight from the receipt.
            GiftCardResponse message = new GiftCardResponse()
            {
                TransactionType = giftCardTransType,
                VerificationMethod = GiftCardVerificationMethod.Swiped,
                TenderType = TenderType.GiftCard,
                CurrencyCode = (CurrencyCode)giftCardRequest?.AmountBreakdown.CurrencyCode,
                GiftCardTransactionId = receipt?.GetReceiptId(),
                ProcessId = receipt?.GetHostReferenceNum(),
                GiftCardMessage = receipt?.GetDisplayText()
            };

            // Approval uses the same rule as GiftCardReceiptToTransactionResponse: the completion
            // flag must be "true" and the code "0" or "000".
            var responseCode = receipt.GetResponseCode();
            //check gift card transaction is complete and responseCode is approved or not.
            if (receipt.GetComplete() == "true" && (responseCode == "0" || responseCode == "000"))
            {
                message.ProcessResult = GiftCardResultCode.Approved;
                message.ResultCode = ResultCode.Success;
            }
            else
            {
                //check response message peform retry
                if (responseCode == "null")
                {
                    message.ProcessResult = GiftCardResultCode.Declined;
                    message.ResultCode = ResultCode.Error;
                    message.GiftCardMessage = receipt?.GetErrorMessage();
                }
                else
                {
                    // Any other non-approved reply is Declined but keeps ResultCode.Success, so
                    // callers must check ProcessResult as well as ResultCode.
                    message.ProcessResult = GiftCardResultCode.Declined;
                    message.ResultCode = ResultCode.Success;
                }
            }

            return message;
        }

    }
}
