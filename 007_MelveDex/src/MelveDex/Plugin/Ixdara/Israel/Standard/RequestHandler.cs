/*
 * Builds the DISCOVERY and AUTHORIZE command objects for a payment from a domain BaseRequest. Both
 * builders follow the same steps: they construct the detail object from the total and currency,
 * apply a voice authorization code found in AdditionalData, and rewrite the message for voids. For
 * a void they point at the original transaction by its id. AUTHORIZE also adds a batch id, a
 * credit term and an installment schedule. The parameterless overloads build a fixed balance check
 * for 0.01.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using static MX.Commands.Payment;
using MX.Models.CommandsStruct;
using DISCOVERY = MX.Commands.Payment.DISCOVERY;
using AUTHORIZE = MX.Commands.Payment.AUTHORIZE;
using System;
using System.Linq;
using Ixdara.Israel.Standard.COM.Objects;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    internal static class RequestHandler
    {
        /// <summary>
        /// previousTransType is used only when transType is Void. It overwrites the TRAN_TYPE value
        /// that GetTransactionType supplied.
        /// </summary>
        public static DISCOVERY CreateDiscoveryRequest(BaseRequest request, TransactionIdentification originalIds,
            TransactionType transType, string previousTransType)
        {
            var transactionDetails = new discoverTransactionDetails(
                request.AmountBreakdown.TotalAmount,
                (int)request.AmountBreakdown.CurrencyCode, GetTransactionType(transType), false,
                null, request.ManualEntry, false, true, true, false);

            // Takes the value of the first AdditionalData entry whose key is in VoiceAuthCode. If
            // AdditionalData is null or no key matches, the result is null and nothing is set.
            var authCode = request.AdditionalData?.Where(data => AdditionalDataString.VoiceAuthCode.Contains(data.Key))
                                                   .Select(data => data.Value).FirstOrDefault();
            if (!string.IsNullOrEmpty(authCode))
            {
                transactionDetails.AUTH_CODE = authCode;
                transactionDetails.VOICE_AUTH = "1";
            }

            if (request.ManualEntry)
            {
                transactionDetails.MANUAL = "1";
                transactionDetails.MANUAL_REASON = "CNP";
            }

            // A void keeps the mapped Charge type only until TRAN_TYPE is replaced with the
            // original transaction's type. MTI "400" marks this message as the void.
            if (transType == TransactionType.Void)
            {
                transactionDetails.MTI = "400";
                transactionDetails.TRAN_TYPE = previousTransType;

                if (!string.IsNullOrWhiteSpace(originalIds?.EFTTransactionId))
                {
                    // If Manual - TRANS_ID=NNNN-NNNN
                    // If Autopilot - UID=NNNN-NNNN-NNNNNNNNN
                    if (originalIds?.EFTTransactionId.Split('-').Length == 2)
                    {
                        transactionDetails.TRANS_ID = originalIds?.EFTTransactionId;
                    }
                    else
                    {
                        transactionDetails.UID = originalIds?.EFTTransactionId;
                    }
                }
            }

            return new DISCOVERY(transactionDetails, 60, 0);
        }

        public static AUTHORIZE CreateAuthorizeRequest(BaseRequest request, TransactionIdentification originalIds,
            Installments installments, TransactionType transType, string creditTerm, string previousTransType)
        {
            // The credit term passed to the constructor comes from GetCreditTerm. That choice has
            // to agree with the installment branch below, which also tests whether FirstAmount and
            // OtherAmount are both zero.
            var transactionDetails = new transactionDetails(false, GetTransactionType(transType),
                request.AmountBreakdown.TotalAmount, (int)request.AmountBreakdown.CurrencyCode,
                null, GetCreditTerm(request, installments),
                2);

            // The batch id is looked up the same way as the auth code: the first matching key
            // wins, and a null or empty value is skipped.
            var batchId = request.AdditionalData?.Where(data => AdditionalDataString.BatchId.Contains(data.Key))
                                                  .Select(data => data.Value).FirstOrDefault();
            if (!string.IsNullOrEmpty(batchId))
            {
                transactionDetails.BATCH_ID = batchId;
            }

            var authCode = request.AdditionalData?.Where(data => AdditionalDataString.VoiceAuthCode.Contains(data.Key))
                                                  .Select(data => data.Value).FirstOrDefault();
            if (!string.IsNullOrEmpty(authCode))
            {
                transactionDetails.AUTH_NUM = authCode;
                transactionDetails.VOICE_AUTH = "1";
            }

            // A non-empty creditTerm string is written to CREDIT_TERMS. Otherwise that field keeps
            // whatever the constructor set.
            if (!string.IsNullOrEmpty(creditTerm))
            {
                transactionDetails.CREDIT_TERMS = creditTerm;
            }

            if (transType == TransactionType.Void)
            {
                transactionDetails.MTI = "400";
                transactionDetails.TRAN_TYPE = previousTransType;

                // Void handling is the same as in CreateDiscoveryRequest: 2 dash-separated parts
                // set TRANS_ID, and any other count sets UID.
                if (!string.IsNullOrWhiteSpace(originalIds?.EFTTransactionId))
                {
                    // If Manual - TRANS_ID=NNNN-NNNN
                    // If Autopilot - UID=NNNN-NNNN-NNNNNNNNN
                    if (originalIds?.EFTTransactionId.Split('-').Length == 2)
                    {
                        transactionDetails.TRANS_ID = originalIds?.EFTTransactionId;
                    }
                    else
                    {
                        transactionDetails.UID = originalIds?.EFTTransactionId;
                    }
                }
            }

            if (request.TenderType == TenderType.Installments)
            {
                // Both amounts zero means a plain count of payments. For example, 3 installments
                // gives PAYMENTS_NUMBER "003", and no amounts are sent.
                if (installments != null &&
                    installments.FirstAmount == decimal.Zero && installments.OtherAmount == decimal.Zero)
                {
                    transactionDetails.PAYMENTS_NUMBER = installments.NumberOfInstallments.ToString("000");
                }
                else if (installments != null)
                {
                    // installments is dereferenced here only when it is not null; a null
                    // installments leaves the payment fields unset.
                    var equalPayment = Math.Floor(request.AmountBreakdown.TotalAmount / installments.NumberOfInstallments);
                    // The split is recomputed from the total; the supplied FirstAmount and
                    // OtherAmount are not used. For example, with a total of 1000 and 3
                    // installments, equalPayment is floor(333.33) = 333. firstPayment is then 1000
                    // - 2*333 = 334, so the first payment absorbs the remainder.
                    var firstPayment =
                        request.AmountBreakdown.TotalAmount - ((installments.NumberOfInstallments - 1) * equalPayment);

                    // The count sent excludes the first payment, and amounts are multiplied by 100
                    // and zero-padded. In the example above this gives "002", then "000000033300"
                    // and "000000033400".
                    transactionDetails.PAYMENTS_NUMBER = (installments.NumberOfInstallments - 1).ToString("000");
                    transactionDetails.NEXT_PAYMENT_AMOUNT = (equalPayment * 100).ToString("000000000000");
                    transactionDetails.FIRST_PAYMENT_AMOUNT = (firstPayment * 100).ToString("000000000000");
                }
            }

            return new AUTHORIZE(transactionDetails, 0);
        }

        public static DISCOVERY CreateDiscoveryRequest()
        {
            // Balance check for 0.01 ILS
            var transactionDetails = new discoverTransactionDetails(0.01m, 376, IxdaraTransactionType.BalanceCheck,
                                                                    false, "", false, false, true, true, false);

            return new DISCOVERY(transactionDetails, 60, 0);
        }

        public static AUTHORIZE CreateAuthorizeRequest()
        {
            // Balance check for 0.01 ILS
            var transactionDetails = new transactionDetails(false, IxdaraTransactionType.BalanceCheck, 0.01m, 376,
                null, 1, 2);

            return new AUTHORIZE(transactionDetails, 0);
        }

        /// <summary>
        /// Purchase and Void map to Charge, while Refund and every unlisted type map to Refund.
        /// </summary>
        private static int GetTransactionType(TransactionType transType)
        {
            switch (transType)
            {
                case TransactionType.Purchase:
                case TransactionType.Void:
                    return IxdaraTransactionType.Charge;
                case TransactionType.Refund:
                default:
                    return IxdaraTransactionType.Refund;
            }
        }

        /// <summary>
        /// For Installments, a null installments or any non-zero FirstAmount or OtherAmount gives
        /// the Installments term. Both amounts zero gives Credit. Every unlisted tender type maps
        /// to Regular.
        /// </summary>
        private static int GetCreditTerm(BaseRequest request, Installments installments)
        {
            switch (request.TenderType)
            {
                case TenderType.Cash:
                    return IxdaraCreditTerm.Immediate;
                case TenderType.Deferred:
                    return IxdaraCreditTerm.IsraCredit;
                case TenderType.Credit:
                    return IxdaraCreditTerm.Regular;
                case TenderType.Installments:
                    if (installments == null || installments.FirstAmount != 0 || installments.OtherAmount != 0)
                    {
                        return IxdaraCreditTerm.Installments;
                    }
                    return IxdaraCreditTerm.Credit;
                default:
                    return IxdaraCreditTerm.Regular;
            }
        }
    }
}
