namespace MelveDex.Plugin.Tellador
{
    using TelreVia.Models;
    using System;
    using System.Globalization;
    using MelveDex.Domain.EFT;



    /// <summary>
    /// Handles the construction of receipts for payment and inquiry responses in the Tellador plug-in implementation.
    /// </summary>
    /// <remarks>The ReceiptHandler provides methods to generate formatted receipts based on Tellador payment and
    /// inquiry response objects. It resolves currency codes, formats dates, and applies various receipt line alignments
    /// for consistent output.</remarks>
    internal class ReceiptHandler : IReceiptHandler
    {
        /// <summary>
        /// Creates a receipt for a Tellador transaction using the provided response body, response header, and receipt
        /// type.
        /// </summary>
        /// <param name="body">The response body containing transaction details.</param>
        /// <param name="header">The response header containing status and timestamp information.</param>
        /// <param name="type">The type of receipt to generate (e.g., customer or merchant copy).</param>
        /// <param name="width">Specifies the width of the receipt in characters.</param>
        /// <returns>A Receipt object containing formatted receipt lines for the transaction.</returns>
        public Receipt CreateReceipt(PaymentResponseBody body, ResponseHeader header, ReceiptType type, int width)
        {
            // Line order here is the printed order, so adding or moving a line shifts the layout
            // of every receipt produced from a payment response.
            Receipt receipt = new Receipt(type);
            ResponseHandler rp = new ResponseHandler(new PluginLogger());
            ReceiptHandler rh = new ReceiptHandler();
            // The header and status lines are read with no null check, so a response without a
            // status or timestamp throws before any line is built.
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.CenterLine(body.btc, width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('*', width) });
            // The left side shows the server's date while the right side shows the local clock
            // time at printing, so the two halves can disagree near midnight.
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine(rh.ConvertDateTimeFormat(header.serverTimestamp), DateTime.Now.ToString("HH:mm:ss"), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("FCRN: ", body.telladorReference, width), TextSize = TextSize.MEDIUM });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.CenterLine(header.status.statusDesc, width), TextSize = TextSize.MEDIUM });
            // The amount is rounded to two decimals and then parsed back with the current culture,
            // so a culture with a comma separator changes what prints and the value loses trailing
            // zeros, for example 12.50 prints as 12.5.
            string totalAmountValue = String.Format("{0:0.00}", body.amount);
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Total Amount:", "", decimal.Parse(totalAmountValue) + " " + Convert.ToString(rp.GetCurrencyCode(body.currency)), width), TextSize = TextSize.MEDIUM });
            // Tips are read straight from the body and formatted with two decimals, for example 3
            // prints as 3.00.
            string tipsValue = body.tips.ToString("0.00") ?? string.Empty;
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Tips: ", tipsValue + " " + Convert.ToString(rp.GetCurrencyCode(body.currency)), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
            // When receiptInfo is null each field falls back to an empty string, so the label
            // still prints with no value after it.
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Merchant ID:" + (body.receiptInfo == null ? string.Empty : body.receiptInfo.merchantId), "", width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Terminal ID:" + (body.receiptInfo == null ? string.Empty : body.receiptInfo.terminalId), "", width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.CenterLine(body.transactionType, width), TextSize = TextSize.MEDIUM  });
            // Only receiptInfo is checked for null, so a receiptInfo without cardInfo throws here
            // and at the Application ID line.
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.CenterLine((body.receiptInfo == null ? string.Empty : body.receiptInfo.cardInfo.cardAcctId), width), TextSize = TextSize.MEDIUM });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine((body.receiptInfo == null ? string.Empty : body.receiptInfo.pinMode), "", width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Receipt No: ", (body.receiptInfo == null ? string.Empty : body.receiptInfo.receiptNumber), width) });
            // The value comes from body.paymentOption, yet it is left blank whenever receiptInfo
            // is null, which keeps the card block consistently empty for responses without receipt
            // data.
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Application: ", body.receiptInfo == null ? string.Empty : body.paymentOption, width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Application ID: ", (body.receiptInfo == null ? string.Empty : body.receiptInfo.cardInfo.appID), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("RRN: " + (body.receiptInfo == null ? string.Empty : body.receiptInfo.rrn), "AuthID: " + (body.receiptInfo == null ? string.Empty : body.receiptInfo.authId), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
            // The footer prints the enum name of the receipt type followed by "copy", so renaming
            // an enum member changes the printed text.
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.CenterLine(Convert.ToString(type) + " copy", width), TextSize = TextSize.MEDIUM });
            return receipt;
        }

        /// <summary>
        /// Generates a receipt for a payment inquiry using the specified response body, response header, receipt type,
        /// and output width.
        /// </summary>
        /// <remarks>The receipt includes formatted transaction details such as amounts, reference numbers,
        /// and merchant information, which may be customized for printing or display purposes. Use this method to
        /// produce user- or merchant-facing receipts for payment inquiries in point-of-sale or transaction
        /// systems.</remarks>
        /// <param name="body">The response body containing payment inquiry details, such as transaction information and receipt data.</param>
        /// <param name="header">The response header providing status information and timestamps related to the payment inquiry.</param>
        /// <param name="type">The type of receipt to generate, indicating whether it is for the customer or merchant copy.</param>
        /// <param name="width">The width, in characters, used to format the receipt output lines.</param>
        /// <returns>A Receipt object containing the formatted receipt lines for the specified payment inquiry response and type.</returns>
        public Receipt CreateInquiryReceipt(PaymentInquiryResponseBody body, ResponseHeader header, ReceiptType type, int width)
        {
            // This builds the same layout as CreateReceipt, with these differences: the
            // transaction type, card account and footer go through the three-argument AlignLine
            // instead of CenterLine, and tips come from receiptInfo.
            Receipt receipt = new Receipt(type);
            ResponseHandler rp = new ResponseHandler(new PluginLogger());
            ReceiptHandler rh = new ReceiptHandler();
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.CenterLine(body.btc, width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('*', width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine(rh.ConvertDateTimeFormat(header.serverTimestamp), DateTime.Now.ToString("HH:mm:ss"), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("FCRN:", body.telladorReference, width), TextSize = TextSize.MEDIUM });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.CenterLine(header.status.statusDesc, width), TextSize = TextSize.MEDIUM });
            string totalAmountValue = String.Format("{0:0.00}", body.amount);
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Total Amount:", "", decimal.Parse(totalAmountValue) + " " + Convert.ToString(rp.GetCurrencyCode(body.currency)), width), TextSize = TextSize.MEDIUM });
            // Tips live inside receiptInfo here, so a missing receiptInfo prints a blank amount
            // that is still followed by the currency code.
            string tipsValue = body.receiptInfo == null ? string.Empty : body.receiptInfo.tips.ToString("0.00") ?? string.Empty;
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Tips:", tipsValue + " " + Convert.ToString(rp.GetCurrencyCode(body.currency)), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Merchant ID:" + (body.receiptInfo == null ? string.Empty : body.receiptInfo.merchantId), "", width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Terminal ID:" + (body.receiptInfo == null ? string.Empty : body.receiptInfo.terminalId), "", width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("", body.transactionType, "", width), TextSize = TextSize.MEDIUM });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("", (body.receiptInfo == null ? string.Empty : body.receiptInfo.cardInfo.cardAcctId), "", width), TextSize = TextSize.MEDIUM });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine((body.receiptInfo == null ? string.Empty : body.receiptInfo.pinMode), "", width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Receipt No: ", (body.receiptInfo == null ? string.Empty : body.receiptInfo.receiptNumber), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Application: ", body.receiptInfo == null ? string.Empty : body.paymentOption, width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("Application ID: ", (body.receiptInfo == null ? string.Empty : body.receiptInfo.cardInfo.appID), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("RRN: " + (body.receiptInfo == null ? string.Empty : body.receiptInfo.rrn), "AuthID: " + (body.receiptInfo == null ? string.Empty : body.receiptInfo.authId), width) });
            receipt.Lines.Add(new ReceiptLine() { Line = new string('-', width) });
            receipt.Lines.Add(new ReceiptLine() { Line = MelveDex.Core.ReceiptService.AlignLine("", Convert.ToString(type) + " copy", "", width), TextSize = TextSize.MEDIUM });
            return receipt;
        }

        /// <summary>
        /// Converts a date string from the format 'yyyyMMddHHmmss' to 'dd/MM/yyyy'.
        /// </summary>
        /// <remarks>If the input string is not in the expected format, the method returns the input string
        /// unchanged.</remarks>
        /// <param name="inputDate">The date string to convert. Must be in the format 'yyyyMMddHHmmss'.</param>
        /// <returns>The date string formatted as 'dd/MM/yyyy' if the input string is valid; otherwise, returns the original
        /// input string.</returns>
        private string ConvertDateTimeFormat(string inputDate)
        {
            // The match must be exact and the server timestamp has no separators, for example
            // "20240131235959" becomes "31/01/2024"; any other shape is printed as received.
            if (DateTime.TryParseExact( inputDate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime))
                {
                    return dateTime.ToString("dd/MM/yyyy");
            }
            return inputDate;
        }
    }
}
