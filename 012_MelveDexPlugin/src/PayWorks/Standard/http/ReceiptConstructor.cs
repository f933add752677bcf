/*
 * Lays out host receipts, line by line through ReceiptService at ReceiptWidth characters, from
 * either a Payworks library receipt or a receipt read as JSON. Both follow the same order: receipt
 * and transaction type, amount, payment details, status, time and date, clearing details, then
 * optional fill-in lines. State is static and shared. ReceiptWidth must be set before building,
 * and receiptLog collects the text of the library receipt just built so the merchant and customer
 * getters can log it.
 */
using Payworks.PayClient.Receipts;
using System;
using MelveDex.Domain.EFT;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Plugin.PayWorks.Standard.http.JsonObjects;

namespace MelveDex.Plugin.PayWorks.Standard.http
{
    static class ReceiptConstructor
    {
        /// <summary>
        /// Cleared at the start of each CreateDefaultReceipt and filled through the ref argument of
        /// every ReceiptService call, so it holds only the latest receipt's text.
        /// </summary>
        private static string receiptLog = null;
        /// <summary>
        /// Set by ResponseConstructor before each library receipt build; the JSON path reads
        /// whatever value was set last.
        /// </summary>
        public static int ReceiptWidth;
        public static Domain.EFT.Receipt GetMerchantReceipt (Payworks.PayClient.Receipts.Receipt receipt, bool mandatory, PluginLogger pluginLogger)
        {
            // Logging comes after building because receiptLog is filled only during
            // CreateDefaultReceipt.
            var melvedexReceipt = CreateDefaultReceipt(receipt, Domain.EFT.ReceiptType.Merchant, mandatory);
            pluginLogger.Log(LoggingLevel.INFO, "Merchant receipt: " + "\n" + receiptLog);
            return melvedexReceipt;
        }

        public static Domain.EFT.Receipt GetCustomerReceipt (Payworks.PayClient.Receipts.Receipt receipt, bool mandatory, PluginLogger pluginLogger)
        {
            var melvedexReceipt = CreateDefaultReceipt(receipt, Domain.EFT.ReceiptType.Customer, mandatory);
            pluginLogger.Log(LoggingLevel.INFO, "Customer receipt: " + "\n" + receiptLog);
            return melvedexReceipt;
        }

        private static Domain.EFT.Receipt CreateDefaultReceipt (Payworks.PayClient.Receipts.Receipt receipt, Domain.EFT.ReceiptType type, bool mandatory)
        {
            // AlignLineAndCreateLine returns the receipt and is reassigned, while CreateLine
            // updates it through ref; both work on this one variable.
            Domain.EFT.Receipt melvedexReceipt = new Domain.EFT.Receipt(type, mandatory);
            receiptLog = null;

            melvedexReceipt = ReceiptService.AlignLineAndCreateLine(receipt.Type.Value, receipt.TransactionType.Value, ReceiptWidth, melvedexReceipt, ref receiptLog);
            // Empty left part, so this line carries only the amount.
            melvedexReceipt = ReceiptService.AlignLineAndCreateLine(string.Empty, receipt.AmountAndCurrency.Value, ReceiptWidth, melvedexReceipt, ref receiptLog);

            // Payment details
            foreach (ReceiptLineItem item in receipt.PaymentDetails)
            {
                melvedexReceipt = ReceiptService.AlignLineAndCreateLine(item.Label, item.Value, ReceiptWidth, melvedexReceipt, ref receiptLog);
            }

            melvedexReceipt = ReceiptService.AlignLineAndCreateLine(receipt.StatusText.Value, string.Empty, ReceiptWidth, melvedexReceipt, ref receiptLog);
            melvedexReceipt = ReceiptService.AlignLineAndCreateLine(receipt.Time.Value, receipt.Date.Value, ReceiptWidth, melvedexReceipt, ref receiptLog);
            foreach (ReceiptLineItem item in receipt.ClearingDetails)
            {
                // A trailing space is added to each clearing label before alignment.
                melvedexReceipt = ReceiptService.AlignLineAndCreateLine(item.Label + " ", item.Value, ReceiptWidth, melvedexReceipt, ref receiptLog);
            }
            if (receipt.TipLineRequired)
            {
                // Tip and total lines each follow a blank line and are a label filled with
                // underscores to the width. E.g. at width 40, "TIP: " (5 characters) gets 35
                // underscores and "TOTAL: " (7) gets 33.
                ReceiptService.CreateLine(string.Empty, ref melvedexReceipt, ref receiptLog);
                string tipString = "TIP: ";
                tipString += new string('_', ReceiptWidth - tipString.Length);
                melvedexReceipt = ReceiptService.AlignLineAndCreateLine(tipString, string.Empty, ReceiptWidth, melvedexReceipt, ref receiptLog);
                ReceiptService.CreateLine(string.Empty, ref melvedexReceipt, ref receiptLog);
                tipString = "TOTAL: ";
                tipString += new string('_', ReceiptWidth - tipString.Length);
                melvedexReceipt = ReceiptService.AlignLineAndCreateLine(tipString, string.Empty, ReceiptWidth, melvedexReceipt, ref receiptLog);
            }

            if (receipt.SignatureLineRequired)
            {
                ReceiptService.CreateLine(string.Empty, ref melvedexReceipt, ref receiptLog);
                string signatureString = "Customer Signature: ";
                // "Customer Signature: " is 20 characters, so width 40 adds 20 underscores. Any
                // width under 20 makes the string constructor throw ArgumentOutOfRangeException.
                signatureString += new string('_', ReceiptWidth - signatureString.Length);
                melvedexReceipt = ReceiptService.AlignLineAndCreateLine(signatureString, string.Empty, ReceiptWidth, melvedexReceipt, ref receiptLog);
            }

            return melvedexReceipt;
        }


        /// <summary>
        /// Builds a customer receipt from a JSON receipt reply in the same order as
        /// CreateDefaultReceipt, with some differences. It adds a blank line after the amount, has
        /// no tip lines and takes no mandatory flag. It uses a local text buffer instead of
        /// receiptLog, logged once at the end.
        /// </summary>
        public static Domain.EFT.Receipt JsonReceiptToMelveDexReceipt(ReceiptResponse receiptResponse, PluginLogger pluginLogger)
        {
            Domain.EFT.Receipt receipt = new Domain.EFT.Receipt(Domain.EFT.ReceiptType.Customer);
            string receiptText = null;
            Data data = receiptResponse.data;

            receipt = ReceiptService.AlignLineAndCreateLine(data.ReceiptType.Value, data.TransactionType.Value, ReceiptWidth, receipt, ref receiptText);
            receipt = ReceiptService.AlignLineAndCreateLine("", data.AmountAndCurrency.Value, ReceiptWidth, receipt, ref receiptText);
            ReceiptService.CreateLine(null, ref receipt, ref receiptText);
            foreach (PaymentDetail detail in data.PaymentDetails)
            {
                receipt = ReceiptService.AlignLineAndCreateLine(detail.Label, detail.Value, ReceiptWidth, receipt, ref receiptText);
            }
            receipt = ReceiptService.AlignLineAndCreateLine(data.StatusText.Value, "", ReceiptWidth, receipt, ref receiptText);
            receipt = ReceiptService.AlignLineAndCreateLine(data.Time.Value, data.Date.Value, ReceiptWidth, receipt, ref receiptText);
            foreach (ClearingDetail detail in data.ClearingDetails)
            {
                receipt = ReceiptService.AlignLineAndCreateLine(detail.Label + " ", detail.Value, ReceiptWidth, receipt, ref receiptText);
            }

            if (data.SignatureLineRequired)
            {
                ReceiptService.CreateLine(string.Empty, ref receipt, ref receiptText);

                string signatureString = "Customer Signature: ";

                signatureString += new string('_', ReceiptWidth - signatureString.Length);
                receipt = ReceiptService.AlignLineAndCreateLine(signatureString, string.Empty, ReceiptWidth, receipt, ref receiptText);
            }

            pluginLogger.Log(LoggingLevel.INFO, receiptText);
            return receipt;
        }
    }
}
