/*
 * Turns the transaction totals from a reconciliation or get-totals response into a printable
 * report receipt. Both ProcessReport overloads pass their totals array to GenerateReportResponse,
 * which builds the receipt lines, and then tag the result as a ZReport. Each labelled line is laid
 * out to the given receipt width through ReceiptService.AlignLine.
 */
using Adyen.Model.Nexo;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using System.Collections.Generic;

namespace MelveDex.Plugin.AdyenCom.Switch.COM
{
    internal class ReportConstructor
    {
        internal ReportResponse ProcessReport(ReconciliationResponse reconciliationResponse, int receiptWidth)
        {
            // End-of-day reconciliation totals are tagged as ZReport.
            ReportResponse response = GenerateReportResponse(reconciliationResponse.TransactionTotals, receiptWidth);
            response.Receipt.ReceiptType = ReceiptType.ZReport;

            return response;
        }

        /// <summary>
        /// Same layout as the reconciliation overload; totals from a get-totals response also get
        /// the ZReport tag.
        /// </summary>
        internal ReportResponse ProcessReport(GetTotalsResponse getTotalsResponse, int receiptWidth)
        {
            ReportResponse response = GenerateReportResponse(getTotalsResponse.TransactionTotals, receiptWidth);
            response.Receipt.ReceiptType = ReceiptType.ZReport;

            return response;
        }

        private ReportResponse GenerateReportResponse(TransactionTotals[] transactionTotals, int receiptWidth)
        {
            // A null or empty totals array yields a ReportResponse made by its default
            // constructor, with no receipt lines added here.
            if (transactionTotals == null || transactionTotals.Length == 0)
                return new ReportResponse();

            Receipt returnReceipt = new Receipt();
            // Each totals group adds four lines (three labelled values and a blank), four more per
            // payment total, then one separator. One group with two payment totals gives 4 + 8 + 1
            // = 13 lines.
            foreach (TransactionTotals transactionTotal in transactionTotals)
            {
                returnReceipt.Lines.AddRange(new List<ReceiptLine>
                {
                    new ReceiptLine(){Line = ReceiptService.AlignLine("Payment instrument type:", transactionTotal.PaymentInstrumentType.ToString(), receiptWidth)},
                    new ReceiptLine(){Line = ReceiptService.AlignLine("Card brand:", transactionTotal.CardBrand, receiptWidth)},
                    new ReceiptLine(){Line = ReceiptService.AlignLine("Payment currency:", transactionTotal.PaymentCurrency, receiptWidth)},
                    new ReceiptLine()
                });

                // A group that has no payment totals array is treated as having no payment totals.
                foreach (PaymentTotals paymentTotal in transactionTotal.PaymentTotals ?? System.Linq.Enumerable.Empty<PaymentTotals>())
                {
                    // Labels are indented three spaces so the payment totals read as nested under
                    // their group's header lines.
                    returnReceipt.Lines.AddRange(new List<ReceiptLine>
                    {
                        new ReceiptLine(){Line = ReceiptService.AlignLine("   Transaction type:", paymentTotal.TransactionType.ToString(), receiptWidth)},
                        new ReceiptLine(){Line = ReceiptService.AlignLine("   Transaction count:", paymentTotal.TransactionCount.ToString(), receiptWidth)},
                        new ReceiptLine(){Line = ReceiptService.AlignLine("   Transaction amount:", paymentTotal.TransactionAmount.ToString(), receiptWidth)},
                        new ReceiptLine()
                    });
                }
                // The separator is exactly receiptWidth dashes, so a width of 40 gives 40 dashes,
                // and it closes off one totals group.
                returnReceipt.Lines.Add(new ReceiptLine() { Line = new string('-', receiptWidth) });
            }

            return new ReportResponse() { Receipt = returnReceipt };
        }
    }
}
