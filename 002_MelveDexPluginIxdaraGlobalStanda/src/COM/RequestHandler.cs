/*
 * Converts plugin requests into payment SDK Payment objects. Every builder except the void builder
 * first runs ValidateAmount on the amount breakdown and then CreateAmount, which formats each
 * amount to at most two decimals and passes zero amounts as null. After that it fills in the
 * currency and the plugin's transaction id. The purchase and refund builders also choose how the
 * card may be presented. The refund, void, pre-auth update and finalize builders pass the original
 * request's additional id as AppSpecificData, and the void builder carries no amounts at all.
 * CreatePrintRequest works on its own, rendering receipt lines as an HTML string.
 */
using System;
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using FenleZo;
using AmountBreakdown = MelveDex.Domain.EFT.AmountBreakdown;
using Decimal = FenleZo.Decimal;

namespace MelveDex.Plugin.Ixdara.Global.Standard.COM
{
    internal class RequestHandler
    {
        public static Payment CreatePurchaseRequest(
            PurchaseRequest request, bool forceOffline)
        {
            // Validation runs first, so a negative or oversized amount is rejected before any
            // payment object is built.
            ValidateAmount(request.AmountBreakdown);

            AmountTotals amounts = CreateAmount(request);

            // A missing transaction id becomes an empty string; forceOffline is copied straight
            // onto the payment.
            var payment = new Payment
            {
                RequestedAmounts = amounts,
                Currency = request.AmountBreakdown.CurrencyCode.ToString() ?? "",
                LocalPaymentId = request.TransactionId ?? "",
                IsForceOffline = forceOffline
            };

            // Manual entry is set first so that the early return below leaves it as the only
            // method; a manual request therefore skips the tender switch and never gets an
            // OrderType.
            payment.RequestedCardPresentationMethods = new List<PresentationMethod>(
                new[] { PresentationMethod.Manual }
            );

            if (request.ManualEntry)
            {
                return payment;
            }

            // Card reading replaces the manual list for every request that is not manual entry.
            payment.RequestedCardPresentationMethods = new List<PresentationMethod>(
                new[] { PresentationMethod.Tap, PresentationMethod.Dip, PresentationMethod.Swipe }
            );

            // The pre-authorisation tender types also set an order type; all tenders use card
            // reading.
            switch (request.TenderType)
            {
                case TenderType.PreAutoComplete:
                    payment.OrderType = OrderType.PreAuthAutoComplete;
                    break;

                case TenderType.EMVOfflineAuth:
                    payment.OrderType = OrderType.PreAuth;
                    break;

                case TenderType.EMVAuthComplete:
                    payment.OrderType = OrderType.PreAuthComplete;
                    break;

                // Tenders not listed above leave OrderType unset and reassign the same
                // card-reading list.
                default:
                    // This will enable NFC/EMV/Swipe reading on the Ixdara Device
                    payment.RequestedCardPresentationMethods = new List<PresentationMethod>(
                        new[] { PresentationMethod.Tap, PresentationMethod.Dip, PresentationMethod.Swipe }
                    );
                    break;
            }


            return payment;
        }

        public static Payment CreateRefundRequest(RefundRequest request)
        {
            ValidateAmount(request.AmountBreakdown);

            AmountTotals amounts = CreateAmount(request);

            // A refund takes the original's additional id when OriginalIds is present and an empty
            // string otherwise; unlike a purchase, it sets no order type and no offline flag.
            var payment = new Payment
            {
                RequestedAmounts = amounts,
                Currency = request.AmountBreakdown.CurrencyCode.ToString() ?? "",
                AppSpecificData = request.OriginalIds != null ? request.OriginalIds.AdditionalId : "",
                LocalPaymentId = request.TransactionId ?? ""
            };



            // Manual entry gets only the manual method, and every other refund gets tap, dip and
            // swipe.
            if (request.ManualEntry)
            {
                payment.RequestedCardPresentationMethods = new List<PresentationMethod>(
                    new[] { PresentationMethod.Manual }
                );
                return payment;
            }

            payment.RequestedCardPresentationMethods = new List<PresentationMethod>(
                new[] { PresentationMethod.Tap, PresentationMethod.Dip, PresentationMethod.Swipe }
            );

            return payment;
        }

        /// <summary>
        /// A void builds no amounts and runs no amount validation; it carries only the original's
        /// additional id and the transaction id.
        /// </summary>
        public static Payment CreateVoidRequest(VoidRequest request)
        {
            return new Payment
            {
                AppSpecificData = request.OriginalIds != null ? request.OriginalIds.AdditionalId : "",
                LocalPaymentId = request.TransactionId ?? ""
            };
        }

        public static Payment CreatePreAuthUpdateRequest(PurchaseRequest request, PluginLogger pluginLogger)
        {
            // Amounts are validated and built before the id check, so a bad amount is reported
            // even when the additional id is also missing.
            ValidateAmount(request.AmountBreakdown);
            var amounts = CreateAmount(request);

            // A null OriginalIds, or a null or empty AdditionalId, is logged at FATAL and rejected
            // as a request argument error on OriginalIds; after this check, AppSpecificData always
            // receives the real id.
            if (string.IsNullOrEmpty(request.OriginalIds?.AdditionalId))
            {
                pluginLogger.Log(LoggingLevel.FATAL, "Additional id missing");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError,
                    ParamName.OriginalIds, "Could not update pre authorization");
            }

            var payment = new Payment
            {
                RequestedAmounts = amounts,
                Currency = request.AmountBreakdown.CurrencyCode.ToString() ?? "",
                AppSpecificData = request.OriginalIds != null ? request.OriginalIds.AdditionalId : "",
                LocalPaymentId = request.TransactionId ?? "",
            };

            return payment;
        }

        /// <summary>
        /// Like the other amount builders, this validates amounts before building them.
        /// </summary>
        public static Payment CreateFinalizePreAuthRequest(FinalizePreAuthRequest request, PluginLogger pluginLogger)
        {
            ValidateAmount(request.AmountBreakdown);
            var amounts = CreateAmount(request);

            // Same guard as the pre-auth update, with only the message changed.
            if (string.IsNullOrEmpty(request.OriginalIds?.AdditionalId))
            {
                pluginLogger.Log(LoggingLevel.FATAL, "Additional id missing");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError,
                    ParamName.OriginalIds, "Could not finalize pre authorization");
            }

            var payment = new Payment
            {
                RequestedAmounts = amounts,
                Currency = request.AmountBreakdown.CurrencyCode.ToString() ?? "",
                AppSpecificData = request.OriginalIds != null ? request.OriginalIds.AdditionalId : "",
                LocalPaymentId = request.TransactionId ?? ""
            };

            return payment;
        }

        /// <summary>
        /// Builds the receipt as HTML. SMALL text is 16px, LARGE and BIG are 24px, and any
        /// other size is 20px.
        /// </summary>
        public static string CreatePrintRequest(List<ReceiptLine> document)
        {
            // An empty list gives an empty string.
            var output = string.Empty;

            foreach (var line in document)
            {
                var str = string.Empty;

                switch (line.TextSize)
                {
                    case TextSize.SMALL:
                        str = str + "<pre style=\"font-size:16px; \">" + line.Line + "</pre>";
                        break;

                    case TextSize.LARGE:
                    case TextSize.BIG:
                        str = str + "<pre style=\"font-size:24px; \">" + line.Line + "</pre>";
                        break;

                    default:
                        str = str + "<pre style=\"font-size:20px;\">" + line.Line + "</pre>";
                        break;
                }

                // An empty line throws away the pre block built above and becomes a bare <br>,
                // which the bold step below can still wrap in <b>.
                if (line.Line == string.Empty)
                {
                    str = "<br>";
                }

                // Example: a BOLD SMALL line "TOTAL" becomes <b><pre style="font-size:16px;
                // ">TOTAL</pre></b>.
                if (line.TextWeight == TextWeight.BOLD)
                {
                    str = "<b>" + str + "</b>";
                }

                // Lines are joined with nothing between them; each pre block gives its own line
                // break in HTML.
                output += str;
            }

            return output;
        }

      
        /// <summary>
        /// Builds the SDK amount totals from the breakdown. Each nonzero amount is formatted with
        /// "0.##", which drops trailing zeros and keeps at most two decimals, and is then parsed
        /// into the SDK's Decimal; zero becomes null. Example: total 25.50, tip 0, tax 0 and
        /// cashback 3 give total "25.5", tip and tax null, and cashback "3".
        /// </summary>
        private static AmountTotals CreateAmount(BaseRequest request)
        {
            var amounts = new AmountTotals();
            Decimal sdkCashBack;
            Decimal sdkTaxAmount;
            Decimal sdkTipAmount;
            Decimal sdkTotalAmount;
            Decimal sdkOrigAmount;
            Decimal sdkTrxTotalAmount ;
            Decimal sdkCheckCashBackAmount;

            // This builder never fills the original and check cashback amounts, so they always go
            // to the SDK as null.
            sdkOrigAmount =  null;
            sdkCheckCashBackAmount =  null;


            if (request.AmountBreakdown.TotalAmount.Equals(0))
            {
                sdkTotalAmount = null;
            }
            else
            {
                sdkTotalAmount = FenleZo.Decimal.Parse(request.AmountBreakdown.TotalAmount.ToString("0.##"));
            }


            if (request.AmountBreakdown.TipAmount.Equals(0))
            {
                sdkTipAmount = null;
            }
            else
            {
                sdkTipAmount = FenleZo.Decimal.Parse(request.AmountBreakdown.TipAmount.ToString("0.##"));
            }

            if (request.AmountBreakdown.TaxAmount.Equals(0))
            {
                sdkTaxAmount = null;
            }
            else
            {
                sdkTaxAmount = FenleZo.Decimal.Parse(request.AmountBreakdown.TaxAmount.ToString("0.##"));
            }



            // The transaction total is the same total amount again, so both slots get the same
            // value or are both null.
            if (request.AmountBreakdown.TotalAmount.Equals(0))
            {
                sdkTrxTotalAmount = null;
            }
            else
            {
                sdkTrxTotalAmount = FenleZo.Decimal.Parse(request.AmountBreakdown.TotalAmount.ToString("0.##"));
            }


            if (request.AmountBreakdown.CashbackAmount.Equals(0))
            {
                sdkCashBack = null;
            }
            else
            {
                sdkCashBack = FenleZo.Decimal.Parse(request.AmountBreakdown.CashbackAmount.ToString("0.##"));
            }

            // SetWithAmounts takes the values by position, so this order of locals must match its
            // parameters.
            amounts.SetWithAmounts(sdkTotalAmount,
                sdkTaxAmount,
                sdkTipAmount,
                sdkOrigAmount,
                sdkCashBack,
                sdkCheckCashBackAmount,
                sdkTrxTotalAmount);

            return amounts;
        }

        /// <summary>
        /// Runs AmountService's non-negative and uint-limit checks on total, tip and cashback; the
        /// tax amount is passed to neither check.
        /// </summary>
        private static void ValidateAmount(AmountBreakdown amountBreakdown)
        {
            AmountService.ValidateAmountNotNegative(ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountNotNegative(ParamName.TipAmount, amountBreakdown.TipAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TipAmount, amountBreakdown.TipAmount);
            AmountService.ValidateAmountNotNegative(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
        }
    }
}
