// Builds a Domain receipt from the terminal's receipt fields (missing from the first commit).
using System;
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Velnemex.Switch.Services
{
    /// <summary>
    /// The terminal sends one receipt dictionary for both copies: a key ending in "_merchant" is a
    /// line of the merchant copy, "_customer" a line of the customer copy, any other key a line of
    /// both. Lines keep the terminal's order and are wrapped at LineWidth.
    /// </summary>
    public class ReceiptBuilder
    {
        private readonly PluginLogger pluginLogger;

        public int LineWidth { get; set; }

        public string UserFieldOnReceipt { get; set; }

        public ReceiptBuilder(PluginLogger pluginLogger)
        {
            this.pluginLogger = pluginLogger;
        }

        public Receipt CreateReceipt(ReceiptType receiptType, Dictionary<string, string> receiptData, bool mandatory)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(CreateReceipt) + " " + receiptType);
            var receipt = new Receipt(receiptType, mandatory);
            if (receiptData == null)
                return receipt;

            string other = receiptType == ReceiptType.Merchant ? "_customer" : "_merchant";
            foreach (var item in receiptData)
            {
                if (item.Key.EndsWith(other, StringComparison.Ordinal) || string.IsNullOrEmpty(item.Value))
                    continue;
                AddText(receipt, item.Value);
            }

            if (!string.IsNullOrWhiteSpace(UserFieldOnReceipt))
                AddText(receipt, UserFieldOnReceipt);

            return receipt;
        }

        private void AddText(Receipt receipt, string text)
        {
            foreach (var line in text.Replace("\r", "").Split('\n'))
            {
                if (LineWidth > 0 && line.Length > LineWidth)
                    receipt.Lines.AddRange(ReceiptService.SplitStringOnSpace(line, LineWidth));
                else
                    receipt.Lines.Add(new ReceiptLine(line));
            }
        }
    }
}
