/*
 * Converts MelveDex EFT requests into ZalnoNex request objects. Purchase and refund both start
 * from CreateDefaultRequest and differ only in AuthorizationType, 0 or 1. CreatePaymentRequest
 * builds separate payment details and lists tip, cashback and surcharge as keyed additional
 * amounts. Both paths send TotalAmount minus CashbackAmount as the base amount.
 */
using MelveDex.Domain.EFT;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.Velletix.Standard
{
    internal class RequestHandler
    {
        public static ZalnoNex.TransactionDetails CreatePurchaseRequest(PurchaseRequest purchaseRequest)
        {
            ZalnoNex.TransactionDetails transactionDetails = CreateDefaultRequest(purchaseRequest);
            transactionDetails.AuthorizationType = 0;
            return transactionDetails;
        }

        public static ZalnoNex.TransactionDetails CreateRefundRequest(MelveDex.Domain.EFT.RefundRequest request)
        {
            ZalnoNex.TransactionDetails transactionDetails = CreateDefaultRequest(request);
            transactionDetails.AuthorizationType = 1;
            return transactionDetails;
        }

        private static ZalnoNex.TransactionDetails CreateDefaultRequest(BaseRequest request)
        {
            ZalnoNex.TransactionDetails transactionDetails = new ZalnoNex.TransactionDetails();
            transactionDetails.Amount = GetBaseAmount(request.AmountBreakdown);
            transactionDetails.CardAcceptorTransactionReference = request.TransactionId;
            transactionDetails.CardholderEngagementMethod = 1;
            transactionDetails.CurrencyId = (int)request.AmountBreakdown.CurrencyCode;
            transactionDetails.CancelOnPaymentDecline = true;

            // Engagement method defaults to 1. Manual entry replaces it with 3, and nothing else
            // changes it.
            if (request.ManualEntry)
            {
                transactionDetails.CardholderEngagementMethod = 3;
            }

            return transactionDetails;
        }

        public static ZalnoNex.PaymentDetails CreatePaymentRequest(AmountBreakdown amount, Guid paymentProcessorId)
        {
            ZalnoNex.PaymentDetails transactionDetails = new ZalnoNex.PaymentDetails
            {
                PaymentProcessorId = paymentProcessorId,
                AdditionalAmounts = new Dictionary<int, decimal>()
            };


            // Only positive amounts are added, under fixed keys 2, 3 and 5, so zero or negative
            // amounts leave no entry. For example, tip 2.50, cashback 0 and surcharge 1.00 give
            // {2: 2.50, 5: 1.00}. The dictionary is new, so no key is added twice.
            if (amount.TipAmount > decimal.Zero)
            {
                transactionDetails.AdditionalAmounts.Add(2, amount.TipAmount);
            }

            if (amount.CashbackAmount > decimal.Zero)
            {
                transactionDetails.AdditionalAmounts.Add(3, amount.CashbackAmount);
            }

            if(amount.SurchargeAmount > decimal.Zero)
            {
                transactionDetails.AdditionalAmounts.Add(5, amount.SurchargeAmount);
            }

            transactionDetails.PaymentAmount = GetBaseAmount(amount);
            return transactionDetails;
        }

        /// <summary>
        /// Only cashback is subtracted, so tip and surcharge stay inside the base amount. For
        /// example, a total of 50 with cashback of 10 gives 40.
        /// </summary>
        private static decimal GetBaseAmount(AmountBreakdown ab)
        {
            return ab.TotalAmount - ab.CashbackAmount;
        }
    }
}
