/*
 * Checks a transaction response against the expected transaction type and the EFT's capability
 * flags. It collects warning strings instead of stopping at the first problem. The raw response is
 * logged at TRACE first. A response that needs further input, such as signature, cashback or
 * card-data checks, is routed only to the verification checks. Every other response goes through
 * the ID, amount, status, token and receipt checks. Both paths end in LogAndFormatWarnings, which
 * returns a header plus a bulleted list and also logs it at WARNING.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Core
{
    public sealed class TransactionResponseValidationService
    {
        /// <summary>
        /// This just validates the values
        /// that could be null or wrong from setup
        /// </summary>
        public static string ValidateTransactionResponse(TransactionResponse response, TransactionType transType,
            IEFT eft, Logger logService)
        {
            var hasValidationError = false;
            var validationWarnings = new List<string>();

            // The response is logged before any check, including when it is null.
            logService?.Log(LoggingLevel.TRACE, response?.ToString() ?? "null");

            // A null response yields a single warning and skips every other check.
            if (response == null)
            {
                validationWarnings.Add("TransactionResponse is null");
                return LogAndFormatWarnings(validationWarnings, logService);
            }

            // If any of these conditions holds, the response counts as an in-progress
            // verification. The normal ID, amount and receipt checks below are skipped for it.
            if (response.AuthorizationStatus == AuthorizationStatus.WaitingForInput ||
                response.ResultCode == ResultCode.CashBackConfirmationNeeded ||
                response.ResultCode == ResultCode.FurtherInformationNeeded ||
                response.ResultCode == ResultCode.SignatureVerificationNeeded ||
                response.ResultCode == ResultCode.VerifyCardData ||
                response.ResultCode == ResultCode.VoiceAuthenticationNeeded ||
                response.VerificationInfo?.Count > 0)
            {
                return ValidateVerificationResponse(response, eft, logService);
            }

            // The flag guards the dereference of Ids below. It is reset afterwards so the amount
            // section can reuse it as its own guard.
            if (response.Ids == null)
            {
                hasValidationError = true;
                validationWarnings.Add("TransactionResponse.Ids is null");
            }

            if (!hasValidationError)
            {
                if (string.IsNullOrEmpty(response.Ids.TransactionId))
                {
                    validationWarnings.Add("TransactionResponse.Ids.TransactionId is empty");
                }

                if (string.IsNullOrEmpty(response.Ids.EFTTransactionId))
                {
                    validationWarnings.Add("TransactionResponse.Ids.EFTTransactionId is empty");
                }
            }

            // The reset keeps a missing Ids from suppressing the AmountBreakdown checks.
            hasValidationError = false;
            if (response.AmountBreakdown == null)
            {
                hasValidationError = true;
                validationWarnings.Add("TransactionResponse.AmountBreakdown is null");
            }

            if (!hasValidationError)
            {
                if (response.AmountBreakdown.CurrencyCode == CurrencyCode.Unknown)
                {
                    validationWarnings.Add("TransactionResponse.AmountBreakdown.CurrencyCode not set");
                }

                // A total of exactly 0 also warns, not just negative totals.
                if (response.AmountBreakdown.TotalAmount <= 0)
                {
                    validationWarnings.Add("TransactionResponse.AmountBreakdown.TotalAmount is 0 or less");
                }

                // Cashback is only expected when the terminal itself handles cashback.
                if (!eft.IsCashbackOnTerminal && response.AmountBreakdown.CashbackAmount > 0)
                {
                    validationWarnings.Add(
                        "TransactionResponse.AmountBreakdown.CashbackAmount is more than 0, EFT.IsCashbackOnTerminal = false");
                }

                // A tip is allowed if either the terminal or the POS supplies tips. It warns only
                // when neither flag is set.
                if (!eft.IsTipOnTerminal && !eft.IsTipFromPOS && response.AmountBreakdown.TipAmount > 0)
                {
                    validationWarnings.Add(
                        "TransactionResponse.AmountBreakdown.TipAmount is more than 0, EFT.IsTipOnTerminal = false and EFT.IsTipFromPOS = false");
                }
            }

            // A missing authorization status is flagged only when the tender type is known.
            if (response.AuthorizationStatus == AuthorizationStatus.None &&
                response.TenderType != TenderType.Unknown)
            {
                validationWarnings.Add("TransactionResponse.AuthorizationStatus is not set");
            }

            if (response.VerificationMethod == EFTVerificationMethod.Unknown)
            {
                validationWarnings.Add("TransactionResponse.VerificationMethod is not set");
            }

            // Passing TransactionType.Unknown as transType turns this comparison off.
            if (transType != TransactionType.Unknown && response.TransactionType != transType)
            {
                validationWarnings.Add(
                    $"TransactionResponse.TransactionType is not {transType}. Value is: {response.TransactionType}");
            }

            if (!eft.IsTokenInResponse && !string.IsNullOrEmpty(response.Token))
            {
                validationWarnings.Add("TransactionResponse.Token has a value, EFT.IsTokenInResponse = false");
            }

            // Receipts are required only for a known tender type. A null receipt, null lines or
            // zero lines all count as missing.
            if (eft.IsReceiptInResponse && response.TenderType != TenderType.Unknown)
            {
                if (response.MerchantReceipt == null || response.MerchantReceipt.Lines == null ||
                    response.MerchantReceipt.Lines.Count <= 0)
                {
                    validationWarnings.Add(
                        "TransactionResponse.MerchantReceipt not set, EFT.IsReceiptInResponse = true");
                }
            }

            if (eft.IsReceiptInResponse && response.TenderType != TenderType.Unknown)
            {
                if (response.CustomerReceipt == null || response.CustomerReceipt.Lines == null ||
                    response.CustomerReceipt.Lines.Count <= 0)
                {
                    validationWarnings.Add(
                        "TransactionResponse.CustomerReceipt not set, EFT.IsReceiptInResponse = true");
                }
            }

            // This is the reverse check: receipts should be empty when the EFT does not return
            // them. The null-conditional chain means a null receipt does not warn.
            if (!eft.IsReceiptInResponse)
            {
                if (response.MerchantReceipt?.Lines?.Count > 0)
                {
                    validationWarnings.Add(
                        "TransactionResponse.MerchantReceipt has lines, EFT.IsReceiptInResponse = false");
                }
            }

            if (!eft.IsReceiptInResponse)
            {
                if (response.CustomerReceipt?.Lines?.Count > 0)
                {
                    validationWarnings.Add(
                        "TransactionResponse.CustomerReceipt has lines, EFT.IsReceiptInResponse = false");
                }
            }

            return LogAndFormatWarnings(validationWarnings, logService);
        }


        /// <summary>
        /// The result code and the VerificationInfo entries are checked against each other in both
        /// directions. First, each verification result code must carry an entry of its matching
        /// type. Second, each entry must match the result code and carry the expected DataType.
        /// </summary>
        private static string ValidateVerificationResponse(TransactionResponse response, IEFT eft, Logger logService)
        {
            var validationWarnings = new List<string>();

            // Two messages cover an empty VerificationInfo: WaitingForInput gets its own wording,
            // and any other reason for arriving here reports the ResultCode.
            if ((response.VerificationInfo == null || response.VerificationInfo.Count == 0) &&
                response.AuthorizationStatus == AuthorizationStatus.WaitingForInput)
            {
                validationWarnings.Add(
                    "TransactionResponse.AuthorizationStatus is WaitingForInput but TransactionResponse.VerificationInfo is empty");
            }
            else if (response.VerificationInfo == null || response.VerificationInfo.Count == 0)
            {
                validationWarnings.Add(
                    $"TransactionResponse.ResultCode is {response.ResultCode} but TransactionResponse.VerificationInfo is empty");
            }

            if (response.VerificationInfo != null && response.VerificationInfo.Count > 0)
            {
                // Verification data alongside a final Success or Error result is inconsistent.
                if (response.ResultCode == ResultCode.Success ||
                    response.ResultCode == ResultCode.Error)
                {
                    validationWarnings.Add(
                        $"TransactionResponse.VerificationInfo has value but ResultCode is: {response.ResultCode}");
                }

                // FurtherInformationNeeded has no case here, so no particular VerificationType is
                // required for it.
                switch (response.ResultCode)
                {
                    case ResultCode.CashBackConfirmationNeeded:
                        if (response.VerificationInfo.FirstOrDefault(x =>
                                x.VerificationType == VerificationType.CashbackAmount) == null)
                        {
                            validationWarnings.Add(
                                "TransactionResponse.ResultCode is CashbackConfirmationNeeded but it's not in TransactionResponse.VerificationInfo");
                        }

                        break;
                    case ResultCode.SignatureVerificationNeeded:
                        if (response.VerificationInfo.FirstOrDefault(x =>
                                x.VerificationType == VerificationType.Signature) == null)
                        {
                            validationWarnings.Add(
                                "TransactionResponse.ResultCode is SignatureVerificationNeeded but it's not in TransactionResponse.VerificationInfo");
                        }

                        // A signature check needs a merchant receipt to sign when the EFT returns
                        // receipts.
                        if (eft.IsReceiptInResponse)
                        {
                            if (response.MerchantReceipt == null || response.MerchantReceipt.Lines == null ||
                                response.MerchantReceipt.Lines.Count <= 0)
                            {
                                validationWarnings.Add(
                                    "TransactionResponse.ResultCode is SignatureVerificationNeeded and EFT.IsReceiptInResponse = true, but MerchantReceipt is empty");
                            }
                        }

                        break;
                    case ResultCode.VerifyCardData:
                        if (response.VerificationInfo.FirstOrDefault(x =>
                                x.VerificationType == VerificationType.CardData) == null)
                        {
                            validationWarnings.Add(
                                "TransactionResponse.ResultCode is VerifyCardData but it's not in TransactionResponse.VerificationInfo");
                        }

                        break;
                    case ResultCode.VoiceAuthenticationNeeded:
                        if (response.VerificationInfo.FirstOrDefault(x =>
                                x.VerificationType == VerificationType.VoiceAuthentication) == null)
                        {
                            validationWarnings.Add(
                                "TransactionResponse.ResultCode is VoiceAuthenticationNeeded but it's not in TransactionResponse.VerificationInfo");
                        }

                        break;
                }

                // Entries of types not listed below, such as CashbackAmount, get no per-entry
                // check.
                foreach (var info in response.VerificationInfo)
                {
                    switch (info.VerificationType)
                    {
                        case VerificationType.Signature:
                            if (response.ResultCode != ResultCode.SignatureVerificationNeeded)
                            {
                                validationWarnings.Add(
                                    $"TransactionResponse.VerificationInfo contains Signature verification but ResultCode is: {response.ResultCode}");
                            }

                            if (info.DataType != DataType.Bool)
                            {
                                validationWarnings.Add(
                                    $"TransactionResponse.VerificationInfo SignatureVerification DataType is not bool. DataType is: {info.DataType}");
                            }

                            break;
                        case VerificationType.CardData:
                            if (response.ResultCode != ResultCode.VerifyCardData)
                            {
                                validationWarnings.Add(
                                    $"TransactionResponse.VerificationInfo contains VerifyCardData but ResultCode is: {response.ResultCode}");
                            }

                            if (info.DataType != DataType.String)
                            {
                                validationWarnings.Add(
                                    $"TransactionResponse.VerificationInfo VerifyCardData DataType is not string. DataType is: {info.DataType}");
                            }

                            break;
                        case VerificationType.VoiceAuthentication:
                            if (response.ResultCode != ResultCode.VoiceAuthenticationNeeded)
                            {
                                validationWarnings.Add(
                                    $"TransactionResponse.VerificationInfo contains VoiceAuthentication but ResultCode is: {response.ResultCode}");
                            }

                            if (info.DataType != DataType.String)
                            {
                                validationWarnings.Add(
                                    $"TransactionResponse.VerificationInfo VoiceAuthentication DataType is not string. DataType is: {info.DataType}");
                            }

                            break;
                        // TotalAmount is not tied to a ResultCode; only its data type is
                        // checked.
                        case VerificationType.TotalAmount:
                            if (info.DataType != DataType.Decimal)
                            {
                                validationWarnings.Add(
                                    $"TransactionResponse.VerificationInfo TotalAmount DataType is not Decimal. DataType is: {info.DataType}");
                            }

                            break;
                    }
                }
            }

            return LogAndFormatWarnings(validationWarnings, logService);
        }

        /// <summary>
        /// Builds the banner that LogAndFormatWarnings places first in the list.
        /// </summary>
        private static string GetValidationHeader(int warnings)
        {
            return
                $"\r\n======================================\r\n" +
                $"ResponseValidation results: {warnings} Warnings\r\n" +
                $"======================================";
        }

        /// <summary>
        /// The count is taken before the header is inserted, so the header does not count itself.
        /// For example, two warnings produce "2 Warnings" followed by two lines starting with "* ".
        /// An empty list still gives a header reading "0 Warnings". The caller's list is modified
        /// by the Insert.
        /// </summary>
        private static string LogAndFormatWarnings(List<string> validationWarnings, Logger logService)
        {
            validationWarnings.Insert(0, GetValidationHeader(validationWarnings.Count));
            var result = string.Join("\n* ", validationWarnings);
            logService?.Log(LoggingLevel.WARNING, result);

            return result;
        }
    }
}
