/*
 * Builds printable Receipt objects from Razor responses, fitting each line to a given width
 * through ReceiptService.AlignLine and logging the finished text at INFO level. ParseReceipt
 * splits the first receipt string on CRLF, passes the pieces around tabs to AlignLine as its outer
 * parts, and cuts long plain lines into width-sized chunks. ParseReportReceipt lays out a small
 * table per payment mode, keeps only SALE and REFUND rows, and ends with the grand total. It
 * dereferences the nested report fields directly, relying on JsonDeserializerService having
 * already rejected nulls along that path.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RazorPay.Models.Responses;
using System;
using System.Linq;

namespace MelveDex.Plugin.RazorPay.Services.ReceiptParserService
{
    /// <summary>
    /// Class for parsing the receipts based on input by the eft methods.
    /// </summary>
    internal class ReceiptParsingService : IReceiptParsingService
    {
        //Private Members
        private readonly IPluginLogger _pluginLogger;

        //COnstructor

        internal ReceiptParsingService(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }
        public Receipt ParseReceipt(RazorReceiptResponse razorReceiptResponse, ReceiptType receiptType, bool mandatory, int receiptWidth)
        {
            // A response with Success false yields an empty receipt of the requested type that is
            // still logged; the two early returns for missing Data or Responses skip the log.
            var returnVal = new Receipt(receiptType, mandatory);
            if (razorReceiptResponse.Success == true)
            {
                if (razorReceiptResponse.Data == null)
                {
                    return returnVal;
                }
                if (razorReceiptResponse.Data.Responses == null)
                {
                    return returnVal;
                }
                // Splits on CRLF only, so a bare newline stays inside a line; just the first
                // response entry's text is used.
                string[] receiptStrings = razorReceiptResponse.Data.Responses[0].ReceiptString.Split(new[] { "\r\n" }, System.StringSplitOptions.None);

                foreach (var line in receiptStrings)
                {
                    if (line.Contains("\t"))
                    {
                        // First and Last take the outer pieces, so "Total\t\t100.00" passes Total
                        // and 100.00 to AlignLine and anything between the first and last tab is
                        // dropped.
                        var split = line.Split('\t');
                        returnVal.Lines.Add(new ReceiptLine
                        {
                            Line = ReceiptService.AlignLine(split.First(), string.Empty, split.Last(), receiptWidth)
                        });
                    }
                    else
                    {

                        if (line.Length > receiptWidth)
                        {
                            // For width 32 and a 70-character line the chunks start at 0, 32 and
                            // 64 with lengths 32, 32 and 6; Math.Min keeps the last Substring
                            // inside the string.
                            for (var i = 0; i < line.Length; i += receiptWidth)
                            {
                                var partialLine = line.Substring(i, Math.Min(receiptWidth, line.Length - i));
                                returnVal.Lines.Add(new ReceiptLine
                                {
                                    Line = ReceiptService.AlignLine(string.Empty, partialLine, string.Empty, receiptWidth)
                                });
                            }
                        }
                        else
                        {
                            returnVal.Lines.Add(
                                new ReceiptLine
                                {
                                    Line = ReceiptService.AlignLine(string.Empty, line, string.Empty, receiptWidth)
                                });
                        }
                    }
                }
            }
            _pluginLogger.Log(LoggingLevel.INFO, $"Receipt:\n {returnVal.GetReceiptText()}");
            return returnVal;
        }
        public Receipt ParseReportReceipt(RazorReportResponse reportResponse, ReceiptType receiptType, int receiptWidth)
        {
            var returnVal = new Receipt(receiptType);

            foreach (var item in reportResponse.Data.Response[0].TxnShiftSummary.PaymentModeSummaryList)
            {
                string paymentMode = item.PaymentMode;
                returnVal.Lines.Add(new ReceiptLine
                {
                    Line = ReceiptService.AlignLine($"PaymentMode:{paymentMode}", string.Empty, receiptWidth)
                });
                // Negative alignment left-justifies within 20 and 10 character columns, so header
                // and rows line up, e.g. SALE padded to 20 then a count of 3 padded to 10.
                returnVal.Lines.Add(new ReceiptLine
                {
                    Line = ReceiptService.AlignLine($"{"TransactionCategory",-20} {"Count",-10} {"Amount",-10}", string.Empty, receiptWidth)
                });

                foreach (var transactionCategory in item.TransactionCategorySummaryList)
                {
                    string category = transactionCategory.TransactionCategory;
                    int count = transactionCategory.Count;
                    // Interpolating the double uses the current culture's default format, so the
                    // decimal separator follows the machine's settings.
                    double amount = transactionCategory.Amount;
                    // Categories other than SALE and REFUND are skipped, compared exactly and
                    // case-sensitively.
                    if (category == "SALE" || category == "REFUND")
                    {
                        returnVal.Lines.Add(new ReceiptLine
                        {
                            Line = ReceiptService.AlignLine($"{category,-20} {count,-10} {amount,-10}", string.Empty, receiptWidth)
                        });
                    }
                }
                returnVal.Lines.Add(new ReceiptLine
                {
                    Line = ReceiptService.AlignLine($"{new string('-', receiptWidth)}", string.Empty, receiptWidth)
                });
            }
            returnVal.Lines.Add(new ReceiptLine
            {
                Line = ReceiptService.AlignLine($"GrandTotal: {reportResponse.Data.Response[0].TxnShiftSummary.GrandTotal}", string.Empty, receiptWidth)
            });

            _pluginLogger.Log(LoggingLevel.INFO, $"Report Receipt:\n{returnVal.GetReceiptText()}");

            return returnVal;
        }
    }
}
