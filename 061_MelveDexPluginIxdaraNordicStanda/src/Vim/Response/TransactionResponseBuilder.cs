/*
 * Maps terminal API results into domain TransactionResponse objects. Direct transaction results
 * and status-query results go through parallel builders that share the same helpers.
 * ErrorTypeCheck sets result code and authorization status for failures, and CreateAmountBreakdown
 * copies the authorized amounts. The Get helpers map terminal strings to domain enums, and
 * CreateReceipts attaches receipts last. Terminal identifiers are packed as JSON into
 * Ids.AdditionalId whenever a terminal transaction id is present.
 */
using System;
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Model;
using Newtonsoft.Json;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.PaymentInstrumentData;
using Ixdara.Vim.Api.Common.Receipt;
using Ixdara.Vim.Api.Results;
using Receipt = Ixdara.Vim.Api.Common.ReceiptData.Receipt;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Response
{
    /// <summary>
    /// Builds MelveDex transaction response
    /// </summary>
    internal static class TransactionResponseBuilder
    {
        /// <summary>
        /// Approved result from a direct transaction: the response is always Success and Approved,
        /// with amounts, verification method, ids, card details and receipts filled from the result
        /// when those parts are present.
        /// </summary>
        public static TransactionResponse BuildSuccessfulTransactionResponse(TransactionResult result, PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse();
            transactionResponse.ResultCode = Domain.EFT.ResultCode.Success;
            transactionResponse.AuthorizationStatus = Domain.EFT.AuthorizationStatus.Approved;
            transactionResponse.TransactionType = GetTransactionType(result.TransactionType.ToString());

            transactionResponse.AmountBreakdown = CreateAmountBreakdown(result);
            // The null-conditional chain yields a null entry mode when payment or card data is
            // missing, so the verification fallback can then rely only on the authentication
            // method.
            transactionResponse.VerificationMethod = GetVerificationMethod(result?.AuthenticationMethod.ToString(), result?.PaymentInstrumentData?.CardData?.EntryMode.ToString());

            // Ids are set only when the terminal returned its own transaction id; without it
            // TransactionId, EFTTransactionId, AdditionalId and AuthCode stay as the new response
            // has them.
            if (result.TerminalTransactionId != null)
            {
                var ixdaraIds = new IxdaraTransactionIds()
                {
                    Id = result.TerminalTransactionId.Id,
                    TimeStamp = result.TerminalTransactionId.Timestamp,
                    TerminalId = result.TerminalId,
                    ServiceId = result.ServiceId,
                };
                transactionResponse.Ids.TransactionId = result.EcrTransactionId?.Id;
                transactionResponse.Ids.EFTTransactionId = result.TerminalTransactionId.Id;
                // Id, timestamp, terminal id and service id travel together as one JSON string;
                // CreateVoidRequest copies an AdditionalId from a request's OriginalIds into the
                // VIM request unchanged.
                transactionResponse.Ids.AdditionalId = JsonConvert.SerializeObject(ixdaraIds);
                transactionResponse.Ids.AuthCode = result.ApprovalCode;
            }

            if (result.PaymentInstrumentData != null)
            {
                // Tender type and card issuer both come from the payment brand, so brand Visa
                // gives issuer Visa and tender Credit.
                transactionResponse.TenderType = GetTenderType(result.PaymentInstrumentData.CardData.PaymentBrand);
                transactionResponse.CardDetails.CardNumber = result.PaymentInstrumentData.CardData.MaskedPan;
                transactionResponse.CardDetails.CardIssuer = result.PaymentInstrumentData.CardData.PaymentBrand;
            }

            // Receipts are attached last because the mandatory-print checks receive the whole
            // response built so far.
            CreateReceipts(result.Receipts, transactionResponse, pluginLogger);

            return transactionResponse;
        }

        /// <summary>
        /// Failure from a direct transaction: ErrorTypeCheck decides whether it counts as declined,
        /// pending or an error, and the amount breakdown is a fresh AmountBreakdown never filled
        /// from the failure result.
        /// </summary>
        public static TransactionResponse BuildUnSuccessfulTransactionResponse(TransactionFailureResult result, PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse();
            transactionResponse.AmountBreakdown = new AmountBreakdown();
            var errorType = result.Error;

            // A Timeout error, for example, gives ResultCode Success with AuthorizationStatus
            // Pending, so the caller sees an unknown outcome rather than a failed call.
            ErrorTypeCheck(errorType, ref transactionResponse);

            transactionResponse.TransactionType = GetTransactionType(result.TransactionType.ToString());
            // EftMessage is the error type name, followed by a colon and the additional reason
            // when one is given, e.g. Timeout with reason x becomes Timeout: x.
            if (result.AdditionalReason != null)
            {
                pluginLogger.Log(LoggingLevel.ERROR, errorType.ToString() + ": " + result.AdditionalReason);
                transactionResponse.EftMessage = errorType.ToString() + ": " + result.AdditionalReason;
            }
            else
            {
                pluginLogger.Log(LoggingLevel.ERROR, errorType.ToString());
                transactionResponse.EftMessage = errorType.ToString();
            }

            if (result.TerminalTransactionId != null)
            {
                var ixdaraIds = new IxdaraTransactionIds()
                {
                    Id = result.TerminalTransactionId.Id,
                    TimeStamp = result.TerminalTransactionId.Timestamp,
                    TerminalId = result.TerminalId,
                    ServiceId = result.ServiceId,
                };
                // Unlike the approved path, no AuthCode is copied on a failure.
                transactionResponse.Ids.TransactionId = result.EcrTransactionId?.Id;
                transactionResponse.Ids.EFTTransactionId = result.TerminalTransactionId.Id;
                transactionResponse.Ids.AdditionalId = JsonConvert.SerializeObject(ixdaraIds);
            }

            if (result.PaymentInstrumentData != null)
            {
                // With no authentication method passed, the verification method rests only on
                // entry mode: ICC gives OnlinePIN, contactless gives CTL, anything else Unknown.
                transactionResponse.VerificationMethod = GetVerificationMethod(null, result?.PaymentInstrumentData?.CardData?.EntryMode.ToString());
                transactionResponse.TenderType = GetTenderType(result.PaymentInstrumentData.CardData.PaymentBrand);
                transactionResponse.CardDetails.CardNumber = result.PaymentInstrumentData.CardData.MaskedPan;
                transactionResponse.CardDetails.CardIssuer = result.PaymentInstrumentData.CardData.PaymentBrand;
            }

            CreateReceipts(result.Receipts, transactionResponse, pluginLogger);

            return transactionResponse;
        }

        /// <summary>
        /// Result of a status query for an earlier transaction: IsTransactionSuccess picks which
        /// inner result is read, and each branch repeats the matching direct builder's mapping.
        /// </summary>
        public static TransactionResponse BuildSuccessfulTransactionResponse(TransactionStatusResult statusResult, PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse();
            // Set before the branch so the failure branch keeps an empty breakdown; the success
            // branch replaces it with the authorized amounts.
            transactionResponse.AmountBreakdown = new AmountBreakdown();

            if (statusResult.IsTransactionSuccess)
            {
                var result = statusResult.TransactionResult;
                transactionResponse.ResultCode = Domain.EFT.ResultCode.Success;
                transactionResponse.AuthorizationStatus = Domain.EFT.AuthorizationStatus.Approved;
                transactionResponse.TransactionType = GetTransactionType(result.TransactionType.ToString());
                transactionResponse.AmountBreakdown = CreateAmountBreakdown(result);
                transactionResponse.VerificationMethod = GetVerificationMethod(result?.AuthenticationMethod.ToString(), result?.PaymentInstrumentData?.CardData?.EntryMode.ToString());

                if (statusResult.TransactionResult?.TerminalTransactionId != null)
                {
                    // ServiceId here comes from the status result itself rather than from the
                    // inner TransactionResult.
                    var ixdaraIds = new IxdaraTransactionIds()
                    {
                        Id = statusResult.TransactionResult.TerminalTransactionId.Id,
                        TimeStamp = statusResult.TransactionResult.TerminalTransactionId.Timestamp,
                        TerminalId = statusResult.TransactionResult.TerminalId,
                        ServiceId = statusResult.ServiceId,
                    };
                    // As in the direct builder, EcrTransactionId may be absent here and at the
                    // failure branch below.
                    transactionResponse.Ids.TransactionId = statusResult.TransactionResult.EcrTransactionId?.Id;
                    transactionResponse.Ids.EFTTransactionId = statusResult.TransactionResult.TerminalTransactionId.Id;
                    transactionResponse.Ids.AdditionalId = JsonConvert.SerializeObject(ixdaraIds);
                    transactionResponse.Ids.AuthCode = statusResult.TransactionResult.ApprovalCode;
                }

                if (result.PaymentInstrumentData != null)
                {
                    transactionResponse.TenderType = GetTenderType(result.PaymentInstrumentData.CardData.PaymentBrand);
                    transactionResponse.CardDetails.CardNumber = result.PaymentInstrumentData.CardData.MaskedPan;
                    transactionResponse.CardDetails.CardIssuer = result.PaymentInstrumentData.CardData.PaymentBrand;
                }

                CreateReceipts(result.Receipts, transactionResponse, pluginLogger);
            }
            else
            {
                // Only TransactionFailureResult is read on this branch; TransactionResult is not
                // touched.
                var result = statusResult.TransactionFailureResult;
                var errorType = result.Error;

                // Same mapping as the direct failure builder, so a status query reporting
                // PurchaseRejected yields Success with Declined.
                ErrorTypeCheck(errorType, ref transactionResponse);

                transactionResponse.TransactionType = GetTransactionType(result.TransactionType.ToString());
                if (result.AdditionalReason != null)
                {
                    pluginLogger.Log(LoggingLevel.ERROR, errorType.ToString() + ": " + result.AdditionalReason);
                    transactionResponse.EftMessage = errorType.ToString() + ": " + result.AdditionalReason;
                }
                else
                {
                    pluginLogger.Log(LoggingLevel.ERROR, errorType.ToString());
                    transactionResponse.EftMessage = errorType.ToString();
                }

                if (result.TerminalTransactionId != null)
                {
                    var ixdaraIds = new IxdaraTransactionIds()
                    {
                        Id = result.TerminalTransactionId.Id,
                        TimeStamp = result.TerminalTransactionId.Timestamp,
                        TerminalId = result.TerminalId,
                        ServiceId = result.ServiceId,
                    };
                    transactionResponse.Ids.TransactionId = result.EcrTransactionId?.Id;
                    transactionResponse.Ids.EFTTransactionId = result.TerminalTransactionId.Id;
                    transactionResponse.Ids.AdditionalId = JsonConvert.SerializeObject(ixdaraIds);
                }

                if (result.PaymentInstrumentData != null)
                {
                    transactionResponse.VerificationMethod = GetVerificationMethod(null,
                                      result?.PaymentInstrumentData?.CardData?.EntryMode.ToString());
                    transactionResponse.TenderType = GetTenderType(result.PaymentInstrumentData.CardData.PaymentBrand);
                    transactionResponse.CardDetails.CardNumber = result.PaymentInstrumentData.CardData.MaskedPan;
                    transactionResponse.CardDetails.CardIssuer = result.PaymentInstrumentData.CardData.PaymentBrand;
                }
                
                CreateReceipts(result.Receipts, transactionResponse, pluginLogger);
            }

            return transactionResponse;
        }

        /// <summary>
        /// The status query itself failed, and the result is read only for its error and reason:
        /// the response is always Error with just the message set, and ErrorTypeCheck, ids, card
        /// details and receipts are skipped.
        /// </summary>
        public static TransactionResponse BuildUnSuccessfulTransactionResponse(TransactionStatusFailureResult statusResult, PluginLogger pluginLogger)
        {
            var errorType = statusResult.Error;

            var transactionResponse = new TransactionResponse();
            transactionResponse.AmountBreakdown = new AmountBreakdown();

            // AuthorizationStatus is not set here and keeps the new response's value.
            transactionResponse.ResultCode = Domain.EFT.ResultCode.Error;
            if (statusResult.AdditionalReason != null)
            {
                pluginLogger.Log(LoggingLevel.ERROR, errorType.ToString() + ": " + statusResult.AdditionalReason);
                transactionResponse.EftMessage = errorType.ToString() + ": " + statusResult.AdditionalReason;
            }
            else
            {
                pluginLogger.Log(LoggingLevel.ERROR, errorType.ToString());
                transactionResponse.EftMessage = errorType.ToString();
            }
            return transactionResponse;

        }
        /// <summary>
        /// Creates breakdown of the amount authorized.
        /// </summary>
        private static AmountBreakdown CreateAmountBreakdown(TransactionResult result)
        {
            var amountBreakdown = new AmountBreakdown();

            // Only non-zero amounts are copied; e.g. authorized 100, cashback 0 and tip 5 set
            // TotalAmount 100 and TipAmount 5 and leave CashbackAmount as the new breakdown has
            // it.
            if (result.AuthorizedAmount != 0)
            {
                amountBreakdown.TotalAmount = result.AuthorizedAmount;
            }
            if (result.CashbackAmount != 0)
            {
                amountBreakdown.CashbackAmount = result.CashbackAmount;
            }
            if (result.TipAmount != 0)
            {
                amountBreakdown.TipAmount = result.TipAmount;
            }

            return amountBreakdown;
        }

        /// <summary>
        /// Creates receipts
        /// </summary>
        /// <param name="receipts">Receipts received from vim api</param>
        /// <param name="transactionResponse">MelveDex Transaction response</param>
        private static void CreateReceipts(List<Receipt> receipts, TransactionResponse transactionResponse, PluginLogger pluginLogger)
        {
            // Receipts are matched by document type, so a second receipt of the same type replaces
            // the first.
            foreach (Receipt vimReceipt in receipts)
            {
                DocumentType receiptType = vimReceipt.DocumentType;
                bool? signatureRequired = vimReceipt.SignatureRequired;
                pluginLogger.Log(LoggingLevel.INFO, string.Format("Receipt type:{0}, Signature:{1}", receiptType.ToString(), signatureRequired.ToString()));
                var receipt = vimReceipt.Content;
                var receiptText = string.Empty;
                // Any format other than plain text leaves receiptText empty, which ReceiptBuilder
                // still turns into a receipt with one empty line.
                if (receipt.Format == ReceiptFormatType.PlainText)
                {
                    receiptText = receipt.Text.PlainText;
                    pluginLogger.Log(LoggingLevel.DEBUG, "ReceiptText: " + receiptText);
                }
                if (receiptType == DocumentType.MerchantReceipt)
                {
                    // The mandatory flag is computed from the response as it stands now, so its
                    // result code, status, ids and card details must already be set.
                    transactionResponse.MerchantReceipt = ReceiptBuilder.CreateReceipt(receiptType, receiptText, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse));
                }
                else
                {
                    // Every document type other than MerchantReceipt lands in CustomerReceipt.
                    transactionResponse.CustomerReceipt = ReceiptBuilder.CreateReceipt(receiptType, receiptText, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse));
                }
            }

        }

        /// <summary>
        /// Error types not listed in the switch leave ResultCode and AuthorizationStatus untouched.
        /// </summary>
        private static void ErrorTypeCheck(FailureErrorType errorType, ref TransactionResponse transactionResponse)
        {
            switch (errorType)
            {
                case FailureErrorType.PurchaseRejected:
                case FailureErrorType.PurchaseFailed:
                    // A rejected or failed purchase is reported as a completed outcome: ResultCode
                    // Success with status Declined.
                    transactionResponse.ResultCode = Domain.EFT.ResultCode.Success;
                    transactionResponse.AuthorizationStatus = Domain.EFT.AuthorizationStatus.Declined;
                    break; //The transaction was previously completed with a failure.
                case FailureErrorType.Timeout:
                case FailureErrorType.Cancelled:
                case FailureErrorType.TransactionInProgress:
                case FailureErrorType.ServiceProviderTimeout:
                case FailureErrorType.UnexpectedHostError:
                    // Uncertain outcomes are reported as Success with status Pending, not as
                    // Error.
                    transactionResponse.ResultCode = Domain.EFT.ResultCode.Success;
                    transactionResponse.AuthorizationStatus = Domain.EFT.AuthorizationStatus.Pending;
                    break; //Transaction status is uncertain
                case FailureErrorType.InvalidEcrRequest:
                case FailureErrorType.EcrNotFound:
                case FailureErrorType.TerminalIdNotSupported:
                case FailureErrorType.InvalidStatusRequest:
                case FailureErrorType.TerminalNotFound:
                case FailureErrorType.UnexpectedError:
                case FailureErrorType.DeviceBusy:
                case FailureErrorType.DeviceFailure:
                    transactionResponse.ResultCode = Domain.EFT.ResultCode.Error;
                    transactionResponse.AuthorizationStatus = Domain.EFT.AuthorizationStatus.None;
                    break; //No transaction has been performed.
            }
        }

        /// <summary>
        /// Matching is case-insensitive through ToUpper; e.g. OnlinePin becomes ONLINEPIN and maps
        /// to OnlinePIN.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(string method, string entryMode)
        {
            switch (method?.ToUpper())
            {
                //Signature
                case "PAPERSIGNATURE":
                case "SIGNATURECAPTURE":
                    return EFTVerificationMethod.Signature;
                //Online pin
                case "ONLINEPIN":
                    return EFTVerificationMethod.OnlinePIN;
                //Offline encipher pin
                case "OFFLINEPIN":
                    return EFTVerificationMethod.OfflinePIN;
                case "PIN_ONLINE_AND_SIGNATURE":
                    return EFTVerificationMethod.OnlinePINAndSignature;
                case "PIN_OFFLINE_AND_SIGNATURE":
                    return EFTVerificationMethod.OfflinePINAndSignature;
                case "NO_CVM":
                    return EFTVerificationMethod.None;
            }

            //Not available based on verification data
            if (string.IsNullOrEmpty(method))
            {
                switch (entryMode?.ToUpper())
                {
                    case "ICC":
                        return EFTVerificationMethod.OnlinePIN;
                    case "CONTACTLESS":
                        return EFTVerificationMethod.CTL;
                }
            }

            return EFTVerificationMethod.Unknown;
        }

        private static TenderType GetTenderType(string tenderType)
        {
            // The brand is upper-cased before matching, so Visa Electron and VISAELECTRON both
            // give Debit, while 0 and any unlisted brand give Unknown.
            switch (tenderType.ToUpper())
            {
                case "MAESTRO":
                case "LANDSBANKI":
                case "LANDSBANKI_IS":
                case "VISA ELECTRON":
                case "VISAELECTRON":
                    return TenderType.Debit;
                case "MASTERCARD":
                case "VISA":
                    return TenderType.Credit;
                case "GIFTCARD":
                    return TenderType.GiftCard;
                case "0":
                default:
                    return TenderType.Unknown;
            }
        }

        private static TransactionType GetTransactionType(string transactionType)
        {
            // The terminal's reversal maps to the domain Void; e.g. Reversal upper-cases to
            // REVERSAL and returns TransactionType.Void.
            switch (transactionType.ToUpper())
            {
                case "PURCHASE":
                    return Domain.EFT.TransactionType.Purchase;
                case "REVERSAL":
                    return Domain.EFT.TransactionType.Void;
                case "REFUND":
                    return Domain.EFT.TransactionType.Refund;
                default:
                    return Domain.EFT.TransactionType.Unknown;
            }
        }
    }
}
