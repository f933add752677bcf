/*
 * Converts a terminal plain-text receipt into a domain Receipt with one ReceiptLine per
 * CRLF-separated line; merchant documents become merchant receipts and every other document type a
 * customer receipt.
 */
using System;
using MelveDex.Domain.EFT;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Receipt;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Response
{
    /// <summary>
    /// Builds MelveDex receipt
    /// </summary>
    internal static class ReceiptBuilder
    {
        /// <summary>
        /// Creates receipt
        /// </summary>
        public static Receipt CreateReceipt(DocumentType documentType, string plainTextReceipt, bool mandatory)
        {
            var receiptType = ReceiptType.Customer;
            if (documentType.Equals(DocumentType.MerchantReceipt))
            {
                receiptType = ReceiptType.Merchant;
            }
            var receipt = new Receipt(receiptType, mandatory);
            // StringSplitOptions.None keeps blank lines, and text with no CRLF, even an empty
            // string, yields exactly one line.
            string[] receiptTextArr = plainTextReceipt.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string receiptLine in receiptTextArr)
            {
                receipt.Lines.Add(new ReceiptLine { Line = receiptLine });
            }
            return receipt;
        }
    }
}
