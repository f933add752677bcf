/*
 * Turns responses from the payment terminal's command library into the POS domain's result
 * objects: transaction results for the discovery, authorise, installment and last-transaction
 * steps, plus receipts, a Z report, barcode reads, signatures and gift-card data. CheckForError
 * screens a raw Response: it throws for a missing response, a terminal id that differs from
 * settings and most failure codes, and otherwise returns true. The Process methods copy fields
 * across and translate terminal codes through the private lookup tables, of which only
 * GetResultCode and GetAuthStatus throw when a code is not listed. State between steps lives only
 * in the KeyValueStoreService passed in. Discovery saves the POS and terminal transaction ids, and
 * authorise saves a numeric batch id. The installment and last-transaction steps read the saved
 * POS transaction id back and get an empty string if none was saved.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdara.Israel.Standard.COM;
using MX.Models.CommandsStruct;
using Ixdara.Israel.Standard.COM.Objects;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using ResultCode = MelveDex.Domain.EFT.ResultCode;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    /// <summary>
    /// Holds no fields and every member is static, so calls share nothing except the
    /// KeyValueStoreService, settings service and logger that callers pass in.
    /// </summary>
    class ResponseHandler
    {

        #region Public Methods
        /// <summary>
        /// Builds the discovery-step result: card details, raw term flags and one prompt for the
        /// next step. It sets ResultCode and AuthorizationStatus to FurtherInformationNeeded and WaitingForInput unless the terminal
        /// reports a cancel. The request must not be null, because TransactionId and
        /// AmountBreakdown are read from it with no null check.
        /// </summary>
        public static TransactionResponse ProcessDiscoveryResponse(Response response, BaseRequest request, TransactionType transType, KeyValueStoreService keyValueStoreService, PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse(request);
            transactionResponse.ResultCode = ResultCode.FurtherInformationNeeded;
            transactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
            // The POS transaction id comes from the request, while the terminal's own id is saved
            // to the store further down instead of being placed on the result.
            transactionResponse.Ids.TransactionId = request.TransactionId;
            transactionResponse.TransactionType = transType;

            // A cancel is recognised by either the IsCancelSucceed flag or the
            // I_10_2_CANCEL_SUCCEED code, the same two-way test used by the authorise and
            // last-transaction handlers.
            if (response?.IsCancelSucceed == true || response.ResultCode == MX.Models.CommandsStruct.ResultCode.I_10_2_CANCEL_SUCCEED)
            {
                // Only the cancel path maps the terminal result code. Every other path leaves
                // ResultCode as FurtherInformationNeeded.
                transactionResponse.ResultCode = GetResultCode(response, pluginLogger);
                transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                // The message is the enum name of the terminal code, a newline, then the
                // terminal's POS_TEXT. Nothing is written to the key-value store on this path, so
                // ids saved earlier stay in place.
                transactionResponse.EftMessage = "Result code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT;
                return transactionResponse;
            }

            // The amount and currency are echoed from the request, not read from the terminal
            // response.
            transactionResponse.AmountBreakdown.TotalAmount = request.AmountBreakdown.TotalAmount;
            transactionResponse.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;
            transactionResponse.CardDetails.CardNumber = response.TRANSACTION_DETAILS.MASKED_PAN;
            transactionResponse.CardDetails.CardExpiryDate = response.TRANSACTION_DETAILS.CARD_EXPIRY;
            // Brand and issuer codes are turned into names by the lookup tables below. For
            // example, BRAND "02" gives "VISA" and ISSUER "06" gives "MAX", and unlisted codes
            // give the fallback strings.
            transactionResponse.CardDetails.CardIssuer = GetCardIssuer(response.TRANSACTION_DETAILS.BRAND);
            transactionResponse.CardDetails.CardIssuerId = GetCardIssuerId(response.TRANSACTION_DETAILS.ISSUER);
            // CREDIT_TERMS selects the tender type, so "1" gives Credit and "3" gives
            // Installments. A FAILED_TO_REACH_GW value of "1" forces OfflinePIN whatever
            // ENTRY_MODE says.
            transactionResponse.TenderType = GetTenderType(response.TRANSACTION_DETAILS.CREDIT_TERMS);
            transactionResponse.VerificationMethod = GetVerificationMethod(response.TRANSACTION_DETAILS.ENTRY_MODE, response.TRANSACTION_DETAILS.FAILED_TO_REACH_GW);
            // If the request carries AdditionalData, that list is the base and the terminal fields
            // are appended after its entries. Otherwise a fresh list is started.
            transactionResponse.AdditionalData = request?.AdditionalData ?? new List<AdditionalData>();
            // Sixteen raw terminal fields are appended under their terminal names, with values
            // unchanged and possibly null. Entries are added without looking for an existing key,
            // so a request that already carries one of these keys ends up with two entries for it.
            // All of these keys except BRAND and ENTRY_MODE also appear in the map that
            // ProcessCardDetailsResponse builds.
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "TERMS_REGULAR", Value = response.TRANSACTION_DETAILS.TERMS_REGULAR });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "TERMS_SPECIAL", Value = response.TRANSACTION_DETAILS.TERMS_SPECIAL });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "TERMS_IMMEDIATE", Value = response.TRANSACTION_DETAILS.TERMS_IMMEDIATE });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "TERMS_CREDIT", Value = response.TRANSACTION_DETAILS.TERMS_CREDIT });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "TERMS_INSTALLMENTS", Value = response.TRANSACTION_DETAILS.TERMS_INSTALLMENTS });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "TERMS_DEFER", Value = response.TRANSACTION_DETAILS.TERMS_DEFER });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "MAX_PAYMENTS", Value = response.TRANSACTION_DETAILS.MAX_PAYMENTS });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "MIN_PAYMENTS", Value = response.TRANSACTION_DETAILS.MIN_PAYMENTS });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "CREDIT_MAX_PAYMENTS", Value = response.TRANSACTION_DETAILS.CREDIT_MAX_PAYMENTS });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "CREDIT_MIN_PAYMENTS", Value = response.TRANSACTION_DETAILS.CREDIT_MIN_PAYMENTS });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "MASKED_PAN", Value = response.TRANSACTION_DETAILS.MASKED_PAN });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "CARD_EXPIRY", Value = response.TRANSACTION_DETAILS.CARD_EXPIRY });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "BALANCE", Value = response.TRANSACTION_DETAILS.BALANCE });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "SPECIAL_CARD_TYPE", Value = response.TRANSACTION_DETAILS.SPECIAL_CARD_TYPE });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "BRAND", Value = response.TRANSACTION_DETAILS.BRAND });
            transactionResponse.AdditionalData.Add(new AdditionalData { Key = "ENTRY_MODE", Value = response.TRANSACTION_DETAILS.ENTRY_MODE });
            // The prompt list starts empty and gets at most one entry. A card that is not treated
            // as a gift card, in a transaction type other than Purchase or Refund, leaves it
            // empty, and the caller then receives no prompt.
            transactionResponse.VerificationInfo = new List<Verification>();

            // The gift-card test comes first, so a card with SPECIAL_CARD_TYPE "06" and BRAND "00"
            // gets the balance display even on a Purchase or Refund and is not offered credit
            // terms. Both comparisons are exact string matches, so "6" or "0" do not qualify.
            if (response.TRANSACTION_DETAILS.SPECIAL_CARD_TYPE == "06" && response.TRANSACTION_DETAILS.BRAND == "00")
            {
                // This entry is display only: its Value is null and it offers no accepted values.
                // The balance is pasted in as the terminal's raw string with no parsing or
                // formatting, so BALANCE "150.00" shows as "GiftCard Balance: 150.00".
                Verification giftcardBalance = new Verification
                {
                    DisplayText = "GiftCard Balance: " + response.TRANSACTION_DETAILS.BALANCE,
                    VerificationType = VerificationType.Unknown,
                    DataType = Domain.ExternalAccessoryManagement.DataType.Decimal,
                    Value = null
                };
                transactionResponse.VerificationInfo.Add(giftcardBalance);
            }
            else if (transType == TransactionType.Purchase || transType == TransactionType.Refund)
            {
                // One single-choice prompt whose options come from the term flags below. They are
                // added in a fixed order: regular, special, immediate, credit, installments.
                Verification availableCreditTerms = new Verification
                {
                    DisplayText = "Available credit terms",
                    VerificationType = VerificationType.SingleSelection,
                    DataType = Domain.ExternalAccessoryManagement.DataType.String,
                    Value = null,
                    AcceptedValues = new List<AcceptedValue>()
                };

                // A term is offered only when its flag is exactly "1"; "0", null or any other text
                // leaves it out. For example, REGULAR "1" and CREDIT "1" with the rest "0" give
                // two options, Regular then Credit. TERMS_DEFER is copied into AdditionalData
                // above but has no option here.
                if (response.TRANSACTION_DETAILS.TERMS_REGULAR == "1")
                {
                    // Each AcceptedValue pairs the IxdaraCreditTerm id, which comes back as the
                    // chosen value, with a display string. Ids and labels do not share names: the
                    // special flag yields the IsraCredit id under the Special label, and the
                    // immediate flag yields Immediate under Debit.
                    availableCreditTerms.AcceptedValues.Add(new AcceptedValue(IxdaraCreditTerm.Regular, CreditTermString.Regular));
                }

                if (response.TRANSACTION_DETAILS.TERMS_SPECIAL == "1")
                {
                    availableCreditTerms.AcceptedValues.Add(new AcceptedValue(IxdaraCreditTerm.IsraCredit, CreditTermString.Special));
                }

                if (response.TRANSACTION_DETAILS.TERMS_IMMEDIATE == "1")
                {
                    availableCreditTerms.AcceptedValues.Add(new AcceptedValue(IxdaraCreditTerm.Immediate, CreditTermString.Debit));
                }

                if (response.TRANSACTION_DETAILS.TERMS_CREDIT == "1")
                {
                    availableCreditTerms.AcceptedValues.Add(new AcceptedValue(IxdaraCreditTerm.Credit, CreditTermString.CreditInstallments));
                }

                if (response.TRANSACTION_DETAILS.TERMS_INSTALLMENTS == "1")
                {
                    // The Installments id is the value ProcessInstallmentResponse compares against
                    // when it decides whether to ask for the first and other amounts.
                    availableCreditTerms.AcceptedValues.Add(new AcceptedValue(IxdaraCreditTerm.Installments, CreditTermString.Installments));
                }

                // The prompt is added even when no flag is "1", in which case its AcceptedValues
                // list is empty.
                transactionResponse.VerificationInfo.Add(availableCreditTerms);
            }

            // These two saves happen only on the non-cancel path. The installment and
            // last-transaction handlers read TransactionId back, defaulting to an empty string.
            // EFTTransactionId is saved from the terminal's TRANS_ID and is not read anywhere in
            // this class.
            keyValueStoreService.AddOrUpdateString(ParamName.TransactionId.ToString(), request.TransactionId);
            keyValueStoreService.AddOrUpdateString(ParamName.EFTTransactionId.ToString(), response.TRANSACTION_DETAILS.TRANS_ID);

            return transactionResponse;
        }

        /// <summary>
        /// Builds the final result of an authorise step. The result code and status are derived
        /// before any branch, so an unlisted terminal code with an unmatched AGGREGATED_CODE throws
        /// EFTException before the cancel test is reached. A cancel or processor error 1036 returns
        /// early, and every other response gets amounts, ids, card fields and both receipts.
        /// TRANSACTION_DETAILS is read before the cancel test, so it has to be present on every
        /// response passed in.
        /// </summary>
        public static TransactionResponse ProcessAuthorizeResponse(Response response, BaseRequest request, TransactionType transType, ISettingsService settingsService, KeyValueStoreService keyValueStoreService, PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse(request);
            // For the I_10_2_CANCEL_SUCCEED code GetResultCode gives Success, and the cancel
            // branch below keeps that ResultCode while replacing only the status.
            transactionResponse.ResultCode = GetResultCode(response, pluginLogger);
            transactionResponse.AuthorizationStatus = GetAuthStatus(response, pluginLogger);
            transactionResponse.Ids.TransactionId = request.TransactionId;
            transactionResponse.TransactionType = transType;
            transactionResponse.Ids.TransactionDateTime = response.TRANSACTION_DETAILS.TRAN_TIME_STAMP;

            if (response?.IsCancelSucceed == true || response.ResultCode == MX.Models.CommandsStruct.ResultCode.I_10_2_CANCEL_SUCCEED)
            {
                // This overrides the status from GetAuthStatus, so a successful cancel is always
                // reported as Cancelled.
                transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                transactionResponse.EftMessage = "Result code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT;
                return transactionResponse;
            }

            // Processor error 1036 stops the result at TerminalOffline, with no card details, ids or
            // receipts. The cashier is told to get a voice authorisation code.
            if (response.TRANSACTION_DETAILS.PROCESSOR_ERROR == "1036")
            {
                // ResultCode keeps the value GetResultCode derived above, so an approval code with
                // processor error 1036 leaves Success beside a TerminalOffline status.
                transactionResponse.AuthorizationStatus = AuthorizationStatus.TerminalOffline;
                transactionResponse.EftMessage = "Please contact bank for voice authentication code";
                return transactionResponse;
            }

            // The amount is echoed from the request. The terminal's TRANSACTION_AMOUNT is used
            // only by the last-transaction handler.
            transactionResponse.AmountBreakdown.TotalAmount = request.AmountBreakdown.TotalAmount;
            transactionResponse.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;
            // The terminal's TRANS_ID and UID become the EFT and additional ids on the result.
            // Discovery saved only TRANS_ID to the store, and this step stores neither.
            transactionResponse.Ids.EFTTransactionId = response.TRANSACTION_DETAILS.TRANS_ID;
            transactionResponse.Ids.AdditionalId = response.TRANSACTION_DETAILS.UID;
            transactionResponse.CardDetails.CardNumber = response.TRANSACTION_DETAILS.MASKED_PAN;
            transactionResponse.CardDetails.CardExpiryDate = response.TRANSACTION_DETAILS.CARD_EXPIRY;
            transactionResponse.CardDetails.CardIssuer = GetCardIssuer(response.TRANSACTION_DETAILS.BRAND);
            transactionResponse.CardDetails.CardIssuerId = GetCardIssuerId(response.TRANSACTION_DETAILS.ISSUER);
            transactionResponse.TenderType = GetTenderType(response.TRANSACTION_DETAILS.CREDIT_TERMS);
            transactionResponse.VerificationMethod = GetVerificationMethod(response.TRANSACTION_DETAILS.ENTRY_MODE, response.TRANSACTION_DETAILS.FAILED_TO_REACH_GW);
            // Both receipts are built from the same RECEIPT_ARR and differ only in ReceiptType.
            transactionResponse.MerchantReceipt = ProccesReceipt(response.TRANSACTION_DETAILS.RECEIPT_ARR, settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Merchant, pluginLogger);
            transactionResponse.CustomerReceipt = ProccesReceipt(response.TRANSACTION_DETAILS.RECEIPT_ARR, settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Customer, pluginLogger);

            // When the request has no AdditionalData, neither AdditionalData nor BatchNumber is
            // set here and the stored batch id is left alone.
            if (request.AdditionalData != null)
            {
                transactionResponse.AdditionalData = request.AdditionalData;
                // The batch number is the Value of the first entry whose key passes
                // AdditionalDataString.BatchId.Contains, or null when no entry does.
                transactionResponse.Ids.BatchNumber = request.AdditionalData?.Where(data => AdditionalDataString.BatchId.Contains(data.Key)).Select(data => data.Value).FirstOrDefault();

                int batchId;
                // The batch number is saved only when it parses as an int. A missing or
                // non-numeric value leaves the stored BatchId unchanged.
                if (int.TryParse(transactionResponse.Ids.BatchNumber, out batchId))
                {
                    // The value is kept as an int, so leading zeros are dropped: a batch number
                    // "000123" is saved as 123.
                    keyValueStoreService.AddOrUpdateInt(ParamName.BatchId.ToString(), batchId);
                }
            }

            // The message is written last, in the same enum-name, newline, POS_TEXT form used on
            // the cancel path. The 1036 path returns its own fixed text instead.
            transactionResponse.EftMessage = "Result code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT;

            pluginLogger.Log(LoggingLevel.TRACE, "Authorize Response parsed to TransactionResponse");
            return transactionResponse;
        }

        /// <summary>
        /// Reports the last transaction the terminal holds. It takes no request, so the POS
        /// transaction id comes from the store. The XML in GW_RESP decides the source: when it
        /// reports records, the status comes from the record's numeric STATUSCODE and the other
        /// fields from TRANSACTION_DETAILS; when it reports zero records, the XML in RowData is
        /// read instead.
        /// </summary>
        public static TransactionResponse ProcessLastTransactionResponse(MX.Models.CommandsStruct.Response response, KeyValueStoreService keyValueStoreService, PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse();
            // Computed once up front, so it can throw EFTException for an unlisted code before
            // either XML string is parsed.
            transactionResponse.ResultCode = GetResultCode(response, pluginLogger);

            if (response?.IsCancelSucceed == true || response.ResultCode == MX.Models.CommandsStruct.ResultCode.I_10_2_CANCEL_SUCCEED)
            {
                // A cancel returns with only ResultCode and status set: no amounts, ids or
                // message.
                transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                return transactionResponse;
            }

            // GW_RESP has to hold a UGPRESPONSE document, because XmlSerializer throws
            // InvalidOperationException when the text does not match that type.
            UGPRESPONSE ugpReport = XmlStringToUGPRESPONSE(response?.GW_RESP);
            // RECORD is reached through null-conditionals and is used only on the branch where
            // records were found.
            RECORD UGPTransactionDetails = ugpReport?.RECORDS?.RECORD;
            // A count of zero sends the lookup to RowData. Any other count uses the single RECORD
            // element and the flat TRANSACTION_DETAILS fields.
            if (ugpReport.NUMRECORDSFOUND == 0)
            {
                // RowData must also parse as a RESPONSE document, or XmlSerializer throws
                // InvalidOperationException.
                RESPONSE rowData = XmlStringToROWDATA(response.RowData);
                TRANDETAILS mxTransactionDetails = rowData?.TRANSACTIONS?.TRANDETAILS;

                // If no TRANDETAILS element is found in RowData, the result is reported as TerminalOffline
                // with "Transaction not found" and no other data.
                if (mxTransactionDetails == null)
                {
                    transactionResponse.ResultCode = GetResultCode(response, pluginLogger);
                    transactionResponse.AuthorizationStatus = AuthorizationStatus.TerminalOffline;
                    transactionResponse.EftMessage = "Transaction not found";
                    return transactionResponse;
                }

                // The RowData path takes its status from the processor error string. Only "0"
                // counts as Approved, "1038" counts as TerminalOffline, and anything else counts as
                // Declined.
                transactionResponse.AuthorizationStatus = GetAuthStatusFromStatusCode(mxTransactionDetails?.PROCESSORERROR);
                // The amount arrives as text in minor units and is divided by 100, so "12345"
                // becomes 123.45. A value that does not parse leaves 0, giving a total of 0.
                // Parsing uses the current culture.
                Decimal.TryParse(rowData.TRANSACTIONS.TRANDETAILS.TRANSACTIONAMOUNT, out var totalAmount);
                transactionResponse.AmountBreakdown.TotalAmount = totalAmount / 100;
                // The terminal's currency value is passed through CurrencyCodeService to get the
                // POS currency code.
                transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(rowData.TRANSACTIONS.TRANDETAILS.ORIGINALCURRENCY);
                // This is the POS transaction id saved by the last discovery step, or an empty
                // string if none was saved. It is not checked against the terminal's TRANSID.
                transactionResponse.Ids.TransactionId = keyValueStoreService.GetString(ParamName.TransactionId.ToString(), "");
                transactionResponse.Ids.EFTTransactionId = rowData.TRANSACTIONS.TRANDETAILS.TRANSID;
                transactionResponse.Ids.AdditionalId = rowData.TRANSACTIONS.TRANDETAILS.UID;
                transactionResponse.Ids.TransactionDateTime = rowData.TRANSACTIONS.TRANDETAILS.TRANTIMESTAMP;
                // This branch fills fewer fields than the record branch: it sets no card expiry,
                // issuer id or verification method.
                transactionResponse.CardDetails.CardNumber = rowData.TRANSACTIONS.TRANDETAILS.MASKEDPAN;
                transactionResponse.CardDetails.CardIssuer = GetCardIssuer(rowData.TRANSACTIONS.TRANDETAILS.BRAND);
                transactionResponse.TenderType = GetTenderType(rowData.TRANSACTIONS.TRANDETAILS.CREDITTERMS);
                // TRANTYPE and MTI together pick the type. For example, "01" with MTI "400" gives
                // Void and "53" gives Refund.
                transactionResponse.TransactionType = GetTransactionType(rowData.TRANSACTIONS.TRANDETAILS.TRANTYPE, rowData.TRANSACTIONS.TRANDETAILS.MTI);
                transactionResponse.EftMessage = "Result code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT;
                return transactionResponse;
            }

            // This uses the int overload, whose table differs from the string overload used above:
            // STATUSCODE 0 means Declined here, while processor error "0" means Approved there. In
            // this table 4 gives Approved and 7 gives Cancelled.
            transactionResponse.AuthorizationStatus = GetAuthStatusFromStatusCode(UGPTransactionDetails.STATUSCODE);
            // The amount is read from the flat TRANSACTION_DETAILS, not from the gateway record,
            // and is scaled the same way, so "5000" becomes 50.00.
            Decimal.TryParse(response.TRANSACTION_DETAILS.TRANSACTION_AMOUNT, out var transactionAmount);
            transactionResponse.AmountBreakdown.TotalAmount = transactionAmount / 100;
            transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.TRANSACTION_DETAILS.ORIGINAL_CURRENCY);
            transactionResponse.Ids.TransactionId = keyValueStoreService.GetString(ParamName.TransactionId.ToString(), "");
            transactionResponse.Ids.EFTTransactionId = response.TRANSACTION_DETAILS.TRANS_ID;
            transactionResponse.Ids.AdditionalId = response.TRANSACTION_DETAILS.UID;
            transactionResponse.Ids.TransactionDateTime = response.TRANSACTION_DETAILS.TRAN_TIME_STAMP;
            transactionResponse.CardDetails.CardNumber = response.TRANSACTION_DETAILS.MASKED_PAN;
            transactionResponse.CardDetails.CardExpiryDate = response.TRANSACTION_DETAILS.CARD_EXPIRY;
            transactionResponse.CardDetails.CardIssuer = GetCardIssuer(response.TRANSACTION_DETAILS.BRAND);
            transactionResponse.CardDetails.CardIssuerId = GetCardIssuerId(response.TRANSACTION_DETAILS.ISSUER);
            transactionResponse.VerificationMethod = GetVerificationMethod(response.TRANSACTION_DETAILS.ENTRY_MODE, response.TRANSACTION_DETAILS.FAILED_TO_REACH_GW);
            transactionResponse.TenderType = GetTenderType(response.TRANSACTION_DETAILS.CREDIT_TERMS);
            transactionResponse.TransactionType = GetTransactionType(response.TRANSACTION_DETAILS.TRAN_TYPE, response.TRANSACTION_DETAILS.MTI);
            transactionResponse.EftMessage = "Result code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT;
            return transactionResponse;
        }

        /// <summary>
        /// Second prompt step, run after a credit term is picked from discovery's options. It makes
        /// no terminal call and does not write to the store. It always asks for the number of
        /// installments, and adds first-amount and other-amount prompts only when the picked term
        /// is the Installments id. Amount and card fields are not set here.
        /// </summary>
        public static TransactionResponse ProcessInstallmentResponse(BaseRequest request, Verification verification, KeyValueStoreService keyValueStoreService)
        {
            var transactionResponse = new TransactionResponse(request);
            transactionResponse.ResultCode = ResultCode.FurtherInformationNeeded;
            transactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
            // The id comes from the store, not from the request passed in, and is empty if
            // discovery saved none.
            transactionResponse.Ids.TransactionId = keyValueStoreService.GetString(ParamName.TransactionId.ToString(), "");
            transactionResponse.VerificationInfo = new List<Verification>();
            // The count prompt is typed as String, so the number of installments comes back as
            // text.
            Verification installmentsToCharge = new Verification()
            {
                DisplayText = "Enter number of installments",
                VerificationType = VerificationType.NumberOfInstallments,
                DataType = Domain.ExternalAccessoryManagement.DataType.String
            };

            transactionResponse.VerificationInfo.Add(installmentsToCharge);

            // verification.Value holds the IxdaraCreditTerm that was chosen from the
            // AcceptedValues offered during discovery.
            var selectedPaymentType = VerificationService.ParseInt(verification.Value);
            // Only the Installments id adds the two amount prompts. Credit, Regular, IsraCredit
            // and Immediate give just the count prompt, as does a value that matches no term.
            if (selectedPaymentType == IxdaraCreditTerm.Installments)
            {
                Verification firstAmount = new Verification()
                {
                    DisplayText = "Enter the first amount",
                    VerificationType = VerificationType.Amount1,
                    DataType = Domain.ExternalAccessoryManagement.DataType.Decimal
                };
                Verification otherAmount = new Verification()
                {
                    DisplayText = "Enter the other amount",
                    VerificationType = VerificationType.Amount2,
                    DataType = Domain.ExternalAccessoryManagement.DataType.Decimal
                };

                transactionResponse.VerificationInfo.Add(firstAmount);
                transactionResponse.VerificationInfo.Add(otherAmount);
            }
            return transactionResponse;
        }

        /// <summary>
        /// Wraps the terminal's SIGNATURE data unchanged and labels it as a BMP image. No
        /// conversion or check of the data is done here.
        /// </summary>
        public static Signature ProccesSignature(Response response)
        {
            return (new Signature
            {
                SignatureData = response.SIGNATURE,
                MimeType = "image/bmp"
            });
        }

        /// <summary>
        /// Makes one receipt line per RECEIPT_ARRAY item, in array order. Each line is laid out by
        /// ReceiptService.AlignLine from the item's VALUE, its HEBREW_TITLE and the line width. The
        /// ReceiptType only labels the receipt, so merchant and customer copies built from the same
        /// array have identical lines. An empty array gives a receipt with no lines.
        /// </summary>
        public static Receipt ProccesReceipt(RECEIPT_ARR receiptList, int receiptWidth, ReceiptType type, PluginLogger pluginLogger)
        {
            Receipt newReceipt = new Receipt(type);
            foreach (RECEIPT_ARR_ITEM prop in receiptList.RECEIPT_ARRAY)
            {
                newReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(prop.VALUE, prop.HEBREW_TITLE, receiptWidth) });
            }
            // Each receipt is logged in full at INFO level after a leading newline, so one
            // authorise writes two receipt logs.
            pluginLogger.Log(LoggingLevel.INFO, "\n" + newReceipt.GetReceiptText());
            return newReceipt;
        }

        /// <summary>
        /// Builds one Z-report receipt from the XML in SETTLEMENT_REPORT. The Report text of every
        /// SETTLED_TERM is split into lines and appended in term order, so the reports of several
        /// terms run together in one receipt. A term with a null Report adds nothing, and lines are
        /// kept as the terminal wrote them.
        /// </summary>
        public static Domain.EFT.ReportResponse ProcessZReport(Response mxResponse, int receiptWitdh, PluginLogger pluginLogger)
        {
            Receipt GeneralZReceipt = new Receipt(ReceiptType.ZReport);
            // SETTLEMENT_REPORT must parse as UGPRESPONSEREPORT, and the loop below reads
            // SETTLED_TERMS and its SETTLED_TERM collection without a null check.
            UGPRESPONSEREPORT ugpReport = XmlStringToUGPRESPONSEREPORT(mxResponse.SETTLEMENT_REPORT);

            foreach (SETTLED_TERM settlementReport in ugpReport.SETTLED_TERMS.SETTLED_TERM)
            {
                if (settlementReport.Report != null)
                {
                    // Splitting on "\n" with StringSplitOptions.None keeps empty lines, so
                    // "A\n\nB" gives three lines: "A", "" and "B". A "\r\n" ending leaves a
                    // trailing "\r" on each line.
                    foreach (var line in settlementReport.Report.Split(new[] { "\n" }, StringSplitOptions.None))
                    {
                        GeneralZReceipt.Lines.Add(new ReceiptLine { Line = line });
                    }
                }
            }
            pluginLogger.Log(LoggingLevel.INFO, GeneralZReceipt.GetReceiptText());

            // Only the receipt is set on the report response.
            return new Domain.EFT.ReportResponse { Receipt = GeneralZReceipt };
        }

        /// <summary>
        /// The terminal's DATA is passed through unchanged, and the read type is set to Barcode on
        /// every call.
        /// </summary>
        public static ReaderResponse ProcessReaderResponse(MX.Models.CommandsStruct.Response mxResponse)
        {
            return new ReaderResponse
            {
                Data = mxResponse.DATA,
                ReadType = ReadType.Barcode
            };
        }

        /// <summary>
        /// Merges two responses from one card transaction into a flat map. It takes thirteen raw
        /// fields from the discovery response, plus BALANCE from the authorise response when that
        /// response has SPECIAL_CARD_TYPE "06" or "76". Values may be null. The keys are distinct
        /// literals, so Dictionary.Add never meets a duplicate.
        /// </summary>
        public static Dictionary<string, string> ProcessCardDetailsResponse(Response discoveryResponse, Response authorizeResponse)
        {
            var cardDetailsResponse = new Dictionary<string, string>();
            cardDetailsResponse.Add("TERMS_REGULAR", discoveryResponse.TRANSACTION_DETAILS.TERMS_REGULAR);
            cardDetailsResponse.Add("TERMS_SPECIAL", discoveryResponse.TRANSACTION_DETAILS.TERMS_SPECIAL);
            cardDetailsResponse.Add("TERMS_IMMEDIATE", discoveryResponse.TRANSACTION_DETAILS.TERMS_IMMEDIATE);
            cardDetailsResponse.Add("TERMS_CREDIT", discoveryResponse.TRANSACTION_DETAILS.TERMS_CREDIT);
            cardDetailsResponse.Add("TERMS_INSTALLMENTS", discoveryResponse.TRANSACTION_DETAILS.TERMS_INSTALLMENTS);
            cardDetailsResponse.Add("TERMS_DEFER", discoveryResponse.TRANSACTION_DETAILS.TERMS_DEFER);
            cardDetailsResponse.Add("MAX_PAYMENTS", discoveryResponse.TRANSACTION_DETAILS.MAX_PAYMENTS);
            cardDetailsResponse.Add("MIN_PAYMENTS", discoveryResponse.TRANSACTION_DETAILS.MIN_PAYMENTS);
            cardDetailsResponse.Add("CREDIT_MAX_PAYMENTS", discoveryResponse.TRANSACTION_DETAILS.CREDIT_MAX_PAYMENTS);
            cardDetailsResponse.Add("CREDIT_MIN_PAYMENTS", discoveryResponse.TRANSACTION_DETAILS.CREDIT_MIN_PAYMENTS);
            cardDetailsResponse.Add("MASKED_PAN", discoveryResponse.TRANSACTION_DETAILS.MASKED_PAN);
            cardDetailsResponse.Add("CARD_EXPIRY", discoveryResponse.TRANSACTION_DETAILS.CARD_EXPIRY);
            cardDetailsResponse.Add("SPECIAL_CARD_TYPE", discoveryResponse.TRANSACTION_DETAILS.SPECIAL_CARD_TYPE);
            // This test reads SPECIAL_CARD_TYPE from the authorise response, while the value
            // stored above comes from discovery. It also differs from the gift-card test in
            // ProcessDiscoveryResponse, which needs "06" with BRAND "00" and does not accept "76".
            if (authorizeResponse.TRANSACTION_DETAILS.SPECIAL_CARD_TYPE == "06" || authorizeResponse.TRANSACTION_DETAILS.SPECIAL_CARD_TYPE == "76")
            {
                cardDetailsResponse.Add("BALANCE", authorizeResponse.TRANSACTION_DETAILS.BALANCE);
            }
            return cardDetailsResponse;
        }

        /// <summary>
        /// Reads the map that ProcessCardDetailsResponse builds. A missing key leaves its local
        /// variable null, and Cardholder receives the SPECIAL_CARD_TYPE value as it stands.
        /// </summary>
        public static GiftCardResponse ProcessGiftCardResponse(Dictionary<string, string> response)
        {
            response.TryGetValue("BALANCE", out var giftcardBalance);
            response.TryGetValue("SPECIAL_CARD_TYPE", out var cardholder);

            var giftCardResponsne = new GiftCardResponse();
            giftCardResponsne.Cardholder = cardholder;
            if (decimal.TryParse(giftcardBalance, out decimal balance))
            {
                giftCardResponsne.AvailableAmount = balance;
            }
            // TryParse sets balance to 0 on failure. This assignment therefore leaves
            // AvailableAmount at 0 when BALANCE is missing or not a number, and at the parsed
            // value otherwise, so "250.5" gives 250.5.
            giftCardResponsne.AvailableAmount = balance;
            return giftCardResponsne;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Screens a raw terminal response. Every outcome is either true or an exception, and no
        /// path returns false, so a normal return means the response may be processed.
        /// </summary>
        public static bool CheckForError(Response response, ISettingsService settingsService, PluginLogger pluginLogger)
        {
            if (response == null)
            {
                // A null response is the only case reported as ConnectionTimeout, and it is logged
                // at ERROR before the throw.
                pluginLogger.Log(LoggingLevel.ERROR, "Timeout waiting for response");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out");
            }
            else
            {
                // This is checked before IsSuccess, so a successful cancel skips both the terminal
                // id check and the result-code table.
                if (response.ResultCode == MX.Models.CommandsStruct.ResultCode.I_10_2_CANCEL_SUCCEED)
                {
                    return true;
                }
                // The terminal id check runs only when IsSuccess is set, and it is skipped when
                // the response carries no SHVA_TERM_ID.
                if (response.IsSuccess)
                {
                    // Non-approved codes are logged here and logged again by
                    // HandleResultCodeExceptions, so one response can produce two identical error
                    // lines.
                    if (response.ResultCode != MX.Models.CommandsStruct.ResultCode.I_0_APPROVED)
                    {
                        pluginLogger.Log(LoggingLevel.ERROR, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);
                    }

                    // if terminal Id sent in response != the one put in settings
                    if (response.SHVA_TERM_ID != null && response.SHVA_TERM_ID != settingsService.GetValueString(SettingType.TerminalID))
                    {
                        pluginLogger.Log(LoggingLevel.ERROR, "Incorrect SHVA Terminal Id\nSHVA Terminal Id:"+ response.SHVA_TERM_ID);
                        throw new EAException(EAException.EAErrorCode.ConfigurationError, "Incorrect SHVA Terminal Id in settings. Please enter the right Id:"+response.SHVA_TERM_ID);
                    }
                }

                return HandleResultCodeExceptions(response, pluginLogger);
            }

        }
        /// <summary>
        /// Maps the terminal code to either continue or throw. Settlement replies are let through
        /// first. Approval without RESULT_CODE "9999" and the call-the-credit-company code return
        /// true, a few codes throw specific exceptions, and every other code throws EFTException
        /// Unknown. When called from CheckForError, a successful cancel never reaches here.
        /// </summary>
        private static bool HandleResultCodeExceptions(Response response, PluginLogger pluginLogger)
        {
            if (response.ResultCode != MX.Models.CommandsStruct.ResultCode.I_0_APPROVED)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);
            }
            // RESULT_CODE is the raw string code and is checked before the enum switch. "92" or
            // "300" with a SETTLEMENT_REPORT present returns true whatever ResultCode says, which
            // lets ProcessZReport read the report. Without a report, these codes go on to the
            // switch.
            if (response.RESULT_CODE == "92" || response.RESULT_CODE == "300")
            {
                if (response.SETTLEMENT_REPORT != null)
                    return true;
            }

            switch (response?.ResultCode)
            {
                // STIP results surface as EAException rather than EFTException, with the code name
                // and POS_TEXT in the message.
                case MX.Models.CommandsStruct.ResultCode.I_1_STIP_APPROVED:
                    throw new EAException(EAException.EAErrorCode.ConnectionInterupted, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);

                case MX.Models.CommandsStruct.ResultCode.I_2_STIP_NOT_APPROVED:
                // A general timeout code shares the Unknown EAException with STIP not approved.
                case MX.Models.CommandsStruct.ResultCode.I_42_GENERAL_TIO:
                    throw new EAException(EAException.EAErrorCode.Unknown, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);

                case MX.Models.CommandsStruct.ResultCode.I_8_TERMINAL_IS_NOT_READY_FOR_THIS_TRANSACTION:
                    throw new EFTException(EFTException.EFTErrorCode.FailureToStartSession, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);

                // A decline throws CardError, so through this check a declined card does not reach
                // the authorise handler's Declined mapping.
                case MX.Models.CommandsStruct.ResultCode.I_40_DECLINED:
                    throw new EFTException(EFTException.EFTErrorCode.CardError, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);

                case MX.Models.CommandsStruct.ResultCode.I_60_BUSY:
                    throw new EFTException(EFTException.EFTErrorCode.Timeout, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);

                // Returning true lets the authorise handler run, where GetAuthStatus maps this
                // code to Declined and GetResultCode maps it to Error.
                case MX.Models.CommandsStruct.ResultCode.I_41_CALL_THE_CREDIT_COMPANY:
                    return true;

                case MX.Models.CommandsStruct.ResultCode.I_0_APPROVED:
                    // An approved enum with the raw RESULT_CODE "9999" is treated as a lost
                    // connection to the terminal and throws CommunicationFailure.
                    if (response?.RESULT_CODE == "9999")
                    {
                        pluginLogger.Log(LoggingLevel.ERROR, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);
                        throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal\n" + response.POS_TEXT);
                    }
                    else
                        return true;

                // The default covers every code not listed above, such as I_43_USER_CANCELED or
                // I_80_CHECK_CARD, and each of them throws EFTException Unknown.
                default:
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);
            }
        }

        /// <summary>
        /// Each XML helper creates a new XmlSerializer for its target type, encodes the string as
        /// UTF-8 and deserialises it. The root element has to match the type's XML mapping, or
        /// Deserialize throws InvalidOperationException. A null string throws from
        /// Encoding.GetBytes.
        /// </summary>
        private static UGPRESPONSEREPORT XmlStringToUGPRESPONSEREPORT(string xmlReport)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(UGPRESPONSEREPORT));
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlReport));

            return (UGPRESPONSEREPORT)serializer.Deserialize(memStream);

        }

        /// <summary>
        /// Parses the GW_RESP gateway reply for the last-transaction lookup.
        /// </summary>
        private static UGPRESPONSE XmlStringToUGPRESPONSE(string xmlReport)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(UGPRESPONSE));
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlReport));

            return (UGPRESPONSE)serializer.Deserialize(memStream);
        }

        /// <summary>
        /// Parses RowData into RESPONSE for the last-transaction fallback used when the gateway
        /// reply reports no records.
        /// </summary>
        private static RESPONSE XmlStringToROWDATA(string xmlReport)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(RESPONSE));
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlReport));

            return (RESPONSE)serializer.Deserialize(memStream);
        }

        /// <summary>
        /// Codes "2" and "3" both give Installments, and "6" or "8" give Debit. Null or any
        /// unlisted code, including two-digit forms such as "01", gives Unknown.
        /// </summary>
        private static TenderType GetTenderType(string tenderType)
        {
            switch (tenderType)
            {
                case "1": return TenderType.Credit;
                case "2": return TenderType.Installments;
                case "3": return TenderType.Installments;
                case "6":
                case "8": return TenderType.Debit;
                default: return TenderType.Unknown;
            }
        }
        /// <summary>
        /// The first parameter is the transaction-type code, not a tender type. Code "01" with MTI
        /// "400" is a Void, "01" with any other MTI is a Purchase, "53" is a Refund, and anything else
        /// is Unknown.
        /// </summary>
        private static TransactionType GetTransactionType(string tenderType, string mti)
        {
            // The MTI is looked at only for code "01". For "53", an MTI of "400" still gives
            // Refund.
            if (tenderType == "01")
            {
                if ("400" == mti)
                {
                    return TransactionType.Void;
                }
                else
                {
                    return TransactionType.Purchase;
                }
            }
            else if (tenderType == "53")
            {
                return TransactionType.Refund;
            }
            return TransactionType.Unknown;
        }
        /// <summary>
        /// Brands 0 to 8 are accepted in both one-digit and two-digit form, so "7" and "07" both
        /// give "DISCOVER". "09", "9", "10" and "11" all give "RFU". Any other value, null
        /// included, gives the string "UNKOWN".
        /// </summary>
        private static string GetCardIssuer(string brand)
        {
            switch (brand)
            {
                case "00":
                case "0": return "PL";
                case "01":
                case "1": return "MASTER";
                case "02":
                case "2": return "VISA";
                case "03":
                case "3": return "DINERS";
                case "04":
                case "4": return "AMEX";
                case "05":
                case "5": return "ISRACARD";
                case "06":
                case "6": return "JCB";
                case "07":
                case "7": return "DISCOVER";
                case "08":
                case "8": return "MAESTRO";
                case "09":
                case "9":
                case "10":
                case "11": return "RFU";
                default: return "UNKOWN";
            }
        }

        /// <summary>
        /// Only "0" has a one-digit form. "1" or "6" give "UNKNOWN", while "01" and "06" give
        /// "ISRACARD" and "MAX".
        /// </summary>
        private static string GetCardIssuerId(string issuer)
        {
            switch (issuer)
            {
                case "0":
                case "00": return "TOURIST";
                case "01": return "ISRACARD";
                case "02": return "CAL";
                case "06": return "MAX";
                default: return "UNKNOWN";
            }
        }
        /// <summary>
        /// The offline flag "1" wins over any entry mode. Any entry mode not listed, including
        /// null, falls back to Unknown.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(string verificationMethod, string isOffline)
        {
            if (isOffline == "1")
            {
                return EFTVerificationMethod.OfflinePIN;
            }
            // Several entry modes share a result: "04" to "07" give CTL, "10" to "13" give
            // Signature, and "00", "80" and "81" give MagneticStripe.
            switch (verificationMethod)
            {
                case "00": return EFTVerificationMethod.MagneticStripe;
                case "04": return EFTVerificationMethod.CTL;
                case "05": return EFTVerificationMethod.CTL;
                case "06": return EFTVerificationMethod.CTL;
                case "07": return EFTVerificationMethod.CTL;
                case "10": return EFTVerificationMethod.Signature;
                case "11": return EFTVerificationMethod.Signature;
                case "12": return EFTVerificationMethod.Signature;
                case "13": return EFTVerificationMethod.Signature;
                case "40": return EFTVerificationMethod.CNP;
                case "50": return EFTVerificationMethod.OnlinePIN;
                case "51": return EFTVerificationMethod.OfflinePINAndSignature;
                case "52": return EFTVerificationMethod.MagneticStripeAndSignature;
                case "80": return EFTVerificationMethod.MagneticStripe;
                case "81": return EFTVerificationMethod.MagneticStripe;
                default: return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Maps the terminal result to the POS result code. Only approval and a successful cancel
        /// give Success. For codes not listed, AGGREGATED_CODE decides, and a null AGGREGATED_CODE
        /// throws NullReferenceException.
        /// </summary>
        private static ResultCode GetResultCode(Response response, PluginLogger pluginLogger)
        {
            // Of the listed codes, only approval and a successful cancel give Success and every
            // other listed code gives Error. The AGGREGATED_CODE table is consulted only for codes
            // outside this list.
            switch (response.ResultCode)
            {
                case MX.Models.CommandsStruct.ResultCode.I_0_APPROVED: return ResultCode.Success;
                case MX.Models.CommandsStruct.ResultCode.I_1_STIP_APPROVED: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_2_STIP_NOT_APPROVED: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_8_TERMINAL_IS_NOT_READY_FOR_THIS_TRANSACTION: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_9_CLIENT_CANCEL: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_10_2_CANCEL_SUCCEED: return ResultCode.Success;
                case MX.Models.CommandsStruct.ResultCode.I_20_CASHIER_PRESSED_X: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_30_RETRY: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_31_RETRY: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_40_DECLINED: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_41_CALL_THE_CREDIT_COMPANY: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_42_GENERAL_TIO: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_43_USER_CANCELED: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_44_CANCELED_BY_CASHIER: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_45_GENERAL_ERROR_NO_CHECK_MESSAFE: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_46_USER_CANCELED: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_50_ERROR_AUTHORIZATION_NOT_CONFIRM_CHARGE: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_51_FAILED_TO_CANCEL_CHARGE: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_60_BUSY: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_61_OUT_OF_INDEX: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_62_INTEREXCHANGE_ERROR: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_63_HASH_TABLES_NO_RESPONSE: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_64_COMM_ERROR: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_65_NO_OPERATION_RECEIPT_TO_BE_DRAWN: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_66_PREV_TRX_REJECTED: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_67_TERMINAL_TIMEOUT: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_70_INVALID_RECEIVED_DATA: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_80_CHECK_CARD: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_81_VOUCHER_ISSUE_ERROR: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_82_PRINT_ERROR: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.E90_NOT_RESPONDING: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_100_ERROR_AUTHORIZATION: return ResultCode.Error;
                case MX.Models.CommandsStruct.ResultCode.I_101_UNREALIZED_AUTHORIZATION: return ResultCode.Error;
                default:
                    // Aggregated "0", "5", "6", "14", "15", "100" and "101" give Success, and the
                    // other listed values give Error. An unlisted value, for example "7", falls
                    // out of the chain and is logged and thrown as EFTException Unknown. Equals is
                    // an exact ordinal match, so "00" or " 0" also throw.
                    if (response.AGGREGATED_CODE.Equals("0")) return ResultCode.Success;
                    else if (response.AGGREGATED_CODE.Equals("1")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("2")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("3")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("4")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("5")) return ResultCode.Success;
                    else if (response.AGGREGATED_CODE.Equals("6")) return ResultCode.Success;
                    else if (response.AGGREGATED_CODE.Equals("8")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("9")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("10")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("11")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("12")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("13")) return ResultCode.Error;
                    else if (response.AGGREGATED_CODE.Equals("14")) return ResultCode.Success;
                    else if (response.AGGREGATED_CODE.Equals("15")) return ResultCode.Success;
                    else if (response.AGGREGATED_CODE.Equals("100")) return ResultCode.Success;
                    else if (response.AGGREGATED_CODE.Equals("101")) return ResultCode.Success;
                    pluginLogger.Log(LoggingLevel.ERROR, "Result Code: " + response.ResultCode.ToString() + "\n" + response.POS_TEXT);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, response.ResultCode.ToString() + "\n" + response.POS_TEXT);
            }
        }

        /// <summary>
        /// Maps the terminal result to an authorisation status. This follows the same layout as
        /// GetResultCode but is a separate table. For example, aggregated 14 gives Success there but
        /// TerminalOffline here.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(Response response, PluginLogger pluginLogger)
        {
            // Several codes that GetResultCode reports as Error map to TerminalOffline here rather
            // than Declined, for example I_9_CLIENT_CANCEL, I_60_BUSY and E90_NOT_RESPONDING.
            // Cashier and user cancels map to Declined.
            switch (response.ResultCode)
            {
                case MX.Models.CommandsStruct.ResultCode.I_0_APPROVED: return AuthorizationStatus.Approved;
                // STIP-approved is reported as TerminalOffline, and HandleResultCodeExceptions turns it
                // into a Timeout exception.
                case MX.Models.CommandsStruct.ResultCode.I_1_STIP_APPROVED: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_2_STIP_NOT_APPROVED: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_8_TERMINAL_IS_NOT_READY_FOR_THIS_TRANSACTION: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_9_CLIENT_CANCEL: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_10_2_CANCEL_SUCCEED: return AuthorizationStatus.Cancelled;
                case MX.Models.CommandsStruct.ResultCode.I_20_CASHIER_PRESSED_X: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_30_RETRY: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_31_RETRY: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_40_DECLINED: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_41_CALL_THE_CREDIT_COMPANY: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_42_GENERAL_TIO: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_43_USER_CANCELED: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_44_CANCELED_BY_CASHIER: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_45_GENERAL_ERROR_NO_CHECK_MESSAFE: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_46_USER_CANCELED: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_50_ERROR_AUTHORIZATION_NOT_CONFIRM_CHARGE: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_51_FAILED_TO_CANCEL_CHARGE: return AuthorizationStatus.Declined;
                case MX.Models.CommandsStruct.ResultCode.I_60_BUSY: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_61_OUT_OF_INDEX: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_62_INTEREXCHANGE_ERROR: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_63_HASH_TABLES_NO_RESPONSE: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_64_COMM_ERROR: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_65_NO_OPERATION_RECEIPT_TO_BE_DRAWN: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_66_PREV_TRX_REJECTED: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_67_TERMINAL_TIMEOUT: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_70_INVALID_RECEIVED_DATA: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_80_CHECK_CARD: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_81_VOUCHER_ISSUE_ERROR: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_82_PRINT_ERROR: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.E90_NOT_RESPONDING: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_100_ERROR_AUTHORIZATION: return AuthorizationStatus.TerminalOffline;
                case MX.Models.CommandsStruct.ResultCode.I_101_UNREALIZED_AUTHORIZATION: return AuthorizationStatus.TerminalOffline;
                default:
                    // Aggregated "0", "5" and "6" give Approved, "14" and "15" give
                    // TerminalOffline, and the other listed values give Declined. "100" and "101"
                    // are Declined here, though GetResultCode calls them Success. An unlisted
                    // value such as "7" is logged and thrown as EFTException Unknown.
                    if (response.AGGREGATED_CODE.Equals("0")) return AuthorizationStatus.Approved;
                    else if (response.AGGREGATED_CODE.Equals("1")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("2")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("3")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("4")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("5")) return AuthorizationStatus.Approved;
                    else if (response.AGGREGATED_CODE.Equals("6")) return AuthorizationStatus.Approved;
                    else if (response.AGGREGATED_CODE.Equals("8")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("9")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("10")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("11")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("12")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("13")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("14")) return AuthorizationStatus.TerminalOffline;
                    else if (response.AGGREGATED_CODE.Equals("15")) return AuthorizationStatus.TerminalOffline;
                    else if (response.AGGREGATED_CODE.Equals("100")) return AuthorizationStatus.Declined;
                    else if (response.AGGREGATED_CODE.Equals("101")) return AuthorizationStatus.Declined;
                    
                    pluginLogger.Log(LoggingLevel.ERROR, response.ResultCode.ToString() + "\n" + response.POS_TEXT);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, response.ResultCode.ToString() + "\n" + response.POS_TEXT);
            }
        }

        /// <summary>
        /// Reads the gateway record's numeric STATUSCODE: 4 gives Approved, 5 gives UserRejected, 6
        /// and 34 give TerminalOffline, and 7 gives Cancelled. 0 and every other value give
        /// Declined.
        /// </summary>
        private static AuthorizationStatus GetAuthStatusFromStatusCode(int status)
        {
            switch (status)
            {
                case 0: return AuthorizationStatus.Declined;
                case 4: return AuthorizationStatus.Approved;
                case 5: return AuthorizationStatus.UserRejected;
                case 6:
                case 34: return AuthorizationStatus.TerminalOffline;
                case 7: return AuthorizationStatus.Cancelled;
                default: return AuthorizationStatus.Declined;
            }
        }

        /// <summary>
        /// Overload chosen for the string PROCESSORERROR from RowData. It shares its name with the
        /// int overload but reads a different code set, so the argument's type decides which table
        /// applies. A null string falls to the default and gives Declined.
        /// </summary>
        private static AuthorizationStatus GetAuthStatusFromStatusCode(string status)
        {
            switch (status)
            {
                case "0": return AuthorizationStatus.Approved;
                case "1038": return AuthorizationStatus.TerminalOffline;
                default: return AuthorizationStatus.Declined;
            }
        }
        #endregion
    }
}
