/*
 * Turns the terminal's plain-text receipt into Receipt objects and reads facts back out of them.
 * Text is split on CRLF. Lines carrying the nine-character "MERCHANT:" or "CUSTOMER:" marker lose
 * their first nine characters. A combined text can be split in two: the merchant part is
 * everything before the first CUSTOMER: line, and the customer part runs from the last CUSTOMER:
 * line to the end. The currency and transaction-type scans take the first matching line. The
 * logger is used only when the currency lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Worldpay.Standard.WorldpayResponse
{
    internal class ReceiptParser
    {
        private readonly PluginLogger _pluginLogger;

        public ReceiptParser(PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public Receipt CreateReceipt(ReceiptType type, string plainTextReceipt, bool mandatory)
        {
            Receipt receipt = new Receipt(type, mandatory);
            // Only "\r\n" separates lines, so text using bare "\n" stays one line. An empty text
            // yields a single empty line.
            string[] lines = plainTextReceipt.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string line in lines)
            {
                if (line.Contains("MERCHANT:") || line.Contains("CUSTOMER:"))
                {
                    // Nine is the length of both "MERCHANT:" and "CUSTOMER:", so a line that
                    // starts with either marker keeps only what follows it.
                    string removedLine = line.Remove(0, 9);
                    receipt.Lines.Add(new ReceiptLine {Line = removedLine});
                }
                else
                {
                    receipt.Lines.Add(new ReceiptLine {Line = line});
                }
            }
            return receipt;
        }

        public Receipt CreateReceiptMerchantRecipt(string plainTextReceipt, bool mandatory)
        {
            var type = ReceiptType.Merchant;
            Receipt receipt = new Receipt(type, mandatory);
            string[] lines = plainTextReceipt.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string line in lines)
            {
                if (line.Contains("MERCHANT:"))
                {
                    string removedLine = line.Remove(0, 9);
                    receipt.Lines.Add(new ReceiptLine {Line = removedLine});
                }
                    else if (line.Contains("CUSTOMER:"))
                {
                    // Stops at the first CUSTOMER: line and leaves the customer section out. For
                    // example, "MERCHANT:A\r\nB\r\nCUSTOMER:C" gives the lines "A" and "B".
                    return receipt;
                }
                else
                {
                    receipt.Lines.Add(new ReceiptLine {Line = line});
                }
            }
            return receipt;
        }

        public Receipt CreateReceiptCustomerRecipt(string plainTextReceipt, bool mandatory)
        {
            var type = ReceiptType.Customer;
            Receipt receipt = new Receipt(type, mandatory);
            string[] lines = plainTextReceipt.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            foreach (string line in lines)
            {
                if (line.Contains("CUSTOMER:"))
                {
                    // Discards everything collected so far, so the result starts at the last
                    // CUSTOMER: line. The earlier example gives only "C". Text without a marker is
                    // kept whole.
                    receipt.Lines.Clear();

                    string removedLine = line.Remove(0, 9);
                    receipt.Lines.Add(new ReceiptLine {Line = removedLine});
                }
                else
                {
                    receipt.Lines.Add(new ReceiptLine {Line = line});
                }
            }
            return receipt;
        }

        /// <summary>
        /// Expects a non-null receipt. A currency-lookup failure logs an error and returns Unknown
        /// without trying later lines.
        /// </summary>
        public CurrencyCode GetCurrencyCodeFromReceipt(Receipt receipt)
        {
            // The capture takes uppercase letters after TOTAL, for example "TOTAL GBP 12.00" gives
            // "GBP"; a line with none, such as "SUBTOTAL 12.00", does not match.
            string regexToFindCurrency = ".*TOTAL\\s*([A-Z]+)";

            //Loop in order to search trough all lines
            foreach (ReceiptLine rl in receipt.Lines)
            {
                
                // The body returns on its first pass, so only the first match on the first
                // matching line is ever used.
                foreach (Match match in Regex.Matches(rl.Line, regexToFindCurrency))
                {
                    try
                    {
                        // Get the first group which is the currency code.
                        return (CurrencyCodeService.Instance.GetCurrencyCode(match.Groups[1].Value));
                    }
                    catch
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, $"could not parse receipt to get currency code");
                        return CurrencyCode.Unknown;
                    }
                }
            }
            return CurrencyCode.Unknown;
        }

        public TransactionType GetTransactionTypeFromReceipt(Receipt receipt)
        {
            //Loop in order to search trough all lines
            foreach (ReceiptLine rl in receipt.Lines)
            {
                // The search is case-sensitive. SALE is tested before REFUND, so a line containing
                // both counts as a purchase, and the first line containing either word decides.
                // The method expects a non-null receipt.
                if (rl.Line.IndexOf("SALE") >= 0)
                {
                    return TransactionType.Purchase;
                  
                }
                if (rl.Line.IndexOf("REFUND") >= 0)
                {
                    return TransactionType.Refund;
                }
            }
            return TransactionType.Unknown;
        }
    }
}
