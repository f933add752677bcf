/*
 * Reads the receipt text file at a fixed path, decoded as GB2312, and turns its lines into Receipt
 * objects for the rest of the plugin. GetReceipt splits the last 64 lines into a merchant part and
 * a customer part. GetZReport wraps every line as one Z-report receipt. GetTraceId searches the
 * file for a transaction ID to recover the trace ID printed near it. Each method rereads the file
 * on every call, so results reflect whatever was last written there; ResponseHandler calls
 * GetReceipt after an approved transaction.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static MelveDex.Domain.EFT.EFTException;

namespace MelveDex.Plugin.UnionPay
{
    class ReceiptHandler
    {
        /// <summary>
        /// Returns only the requested part: Merchant or Customer, while any other ReceiptType gives
        /// an empty Receipt. A read failure is logged as a warning and also yields an empty Receipt
        /// rather than an exception.
        /// </summary>
        public static Receipt GetReceipt(ReceiptType type, PluginLogger pluginLogger)
        {
            string[] lines;
            try
            {
                lines = System.IO.File.ReadAllLines("C:\\MelveDex\\gmc\\receipt.txt", Encoding.GetEncoding("gb2312"));
            }
            catch
            {
                pluginLogger.Log(LoggingLevel.WARNING, "Unable to read receipt.txt at C:\\MelveDex\\gmc Please check if the location is correct");
                return new Receipt();
            }
            var merchantReceipt = new Receipt(ReceiptType.Merchant);
            merchantReceipt.Lines = new List<ReceiptLine>();

            var customerReceipt = new Receipt(ReceiptType.Customer);
            customerReceipt.Lines = new List<ReceiptLine>();

            // Take last 64 rows of receipt file. 64 rows ensures we get at least one Merchant Receipt
            try
            {
                // The merchant part runs from 64 lines before the end up to 32 lines before the
                // end. With 100 lines this takes indices 36 to 67. With 50 lines Math.Max clamps
                // the start to 0 and takes indices 0 to 17, so the merchant part can be shorter
                // than 32.
                for (var i = Math.Max(0, lines.Length - 64); i < lines.Length - 32; i++)
                {
                    var line = new ReceiptLine();
                    line.Line = lines[i];
                    merchantReceipt.Lines.Add(line);
                }

                // When the file has at least 32 lines, the customer part is the final 32 lines,
                // for example indices 68 to 99 of 100. With fewer than 32 lines the start index is
                // negative, the indexer throws, and the catch below rethrows that as EFTException.
                for (var i = lines.Length - 32; i < lines.Length; i++)
                {
                    var line = new ReceiptLine();
                    line.Line = lines[i];
                    customerReceipt.Lines.Add(line);
                }
            }
            catch (Exception e)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Failed to get the receipt in GMC/receipt.txt.\n" + e.Message);
                throw new EFTException(EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }

            if (type == ReceiptType.Customer)
            {
                return customerReceipt;
            }
            else if (type == ReceiptType.Merchant)
            {
                return merchantReceipt;
            }
            else
            {
                return new Receipt();
            }
        }

        /// <summary>
        /// Reads in Z-Report receipt from txt file
        /// </summary>
        /// <returns>ReportResponse object containing the Receipt</returns>
        public static ReportResponse GetZReport(PluginLogger pluginLogger)
        {
            // Unlike GetReceipt, this keeps every line of the file in order, with no 64-line
            // window.
            var report = new ReportResponse();
            string[] lines;
            try
            {
                lines = System.IO.File.ReadAllLines("C:\\MelveDex\\gmc\\receipt.txt", Encoding.GetEncoding("gb2312"));
            }
            catch
            {
                // A read failure returns a report whose Receipt is empty instead of throwing.
                pluginLogger.Log(LoggingLevel.WARNING, "Unable to read receipt.txt at C:\\MelveDex\\gmc Please check if the location is correct");
                report.Receipt = new Receipt();
                return report;
            }

            var receipt = new Receipt(ReceiptType.ZReport);
            receipt.Lines = new List<ReceiptLine>();

            try
            {
                foreach (var entry in lines)
                {
                    var line = new ReceiptLine();
                    line.Line = entry;
                    receipt.Lines.Add(line);
                }
                report.Receipt = receipt;
            }
            catch (Exception e)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse data in receipt.txt, e.message: " + e.Message);
                throw new EFTException(EFTErrorCode.CorruptedDataReceived, "Could not parse the response from the terminal", e);

            }

            return report;
        }

        /// <summary>
        /// Get trace id based on eftTransactionId belonging to a given transaction
        /// </summary>
        /// <returns>TraceId as a string</returns>
        public static string GetTraceId(string eftTransactionId, PluginLogger pluginLogger)
        {
            string[] lines;
            try
            {
                lines = System.IO.File.ReadAllLines("C:\\MelveDex\\gmc\\receipt.txt", Encoding.GetEncoding("gb2312"));
            }
            catch
            {
                // Unlike the two receipt readers, a read failure here throws DataMissing, since no
                // trace ID can be produced without the file.
                pluginLogger.Log(LoggingLevel.ERROR, "Unable to read receipt.txt at C:\\MelveDex\\gmc Please check if the location is correct");
                throw new EFTException(EFTErrorCode.DataMissing, "Unable to read receipt.txt at C:\\MelveDex\\gmc Please check if the location is correct");
            }

            // Find line containing EFTTransactionId in receipt.txt file
            for (int i = 0; i < lines.Length; i++)
            {
                // Scans from the top and stops at the first line containing the ID, so if the ID
                // appears in several receipts the earliest one in the file wins.
                if (lines[i].Contains(eftTransactionId))
                {
                    var traceIdString = lines[i - 2]; // trace id displayed 2 lines above eftTransactionId line
                    // Six characters is also the width RequestHandler pads AdditionalId to when
                    // sending it as the original document number for voids.
                    return traceIdString.Substring(traceIdString.Length - 6); // trace id is displayed at end of traceIdString
                }
            }

            // Reached only when no line contains the ID; this ends in TransactionNotFound.
            pluginLogger.Log(LoggingLevel.ERROR, "Unable to find the transaction with the EFTTransaction ID: " + eftTransactionId);
            throw new EFTException(EFTErrorCode.TransactionNotFound, "Transaction not found");
        }
    }
}
