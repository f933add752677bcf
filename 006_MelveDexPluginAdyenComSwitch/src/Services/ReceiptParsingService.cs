/*
 * Turns the receipt blocks of an Adyen terminal response into the host's Receipt objects, one for
 * the merchant and one for the customer. Each public method picks a block from the array by
 * position and passes it, with a new empty Receipt, to CreateDefaultReceipt. That method reads
 * each output text as name, value and key tokens and adds lines through ReceiptService, using the
 * configured receipt line width. Parsing errors are logged and swallowed, so the caller gets the
 * lines built before the failure instead of an exception.
 */
using Adyen.Model.TerminalApi;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    /// <summary>
    /// Service for parsing Adyen Receipts
    /// </summary>
    internal class ReceiptParsingService : IReceiptParsingService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;

        public ReceiptParsingService(IPluginLogger pluginLogger, ISettingsService settingsService)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Parses the Adyen.Model.PaymentReceipt array and gets the customer receipt from index 1
        /// </summary>
        /// <param name="adyenReceipt"></param>
        /// <param name="mandatory">Whether the receipt is mandatory</param>
        /// <returns></returns>
        public Receipt CreateCustomerReceipt(PaymentReceipt[] adyenReceipt, bool mandatory)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CustomerReceipt:\n");

            // The customer copy is the second block, so a null array or one with fewer than two
            // blocks gives null instead of a receipt.
            if (adyenReceipt == null || adyenReceipt.Length <= 1) return null;

            return CreateDefaultReceipt(adyenReceipt[1], new Receipt(ReceiptType.Customer, mandatory));
        }

        /// <summary>
        /// Parses the Adyen.Model.PaymentReceipt array and gets the merchant receipt from index 0
        /// </summary>
        /// <param name="adyenReceipt"></param>
        /// <param name="mandatory">Whether the receipt is mandatory</param>
        /// <returns></returns>
        public Receipt CreateMerchantReceipt(PaymentReceipt[] adyenReceipt, bool mandatory)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "MerchantReceipt:\n");
            // The merchant copy is the first block, so only a null or empty array gives null.
            if (adyenReceipt == null || adyenReceipt.Length == 0) return null;
            return CreateDefaultReceipt(adyenReceipt[0], new Receipt(ReceiptType.Merchant, mandatory));
        }

        /// <summary>
        /// Method that parses an PaymentReceipt to a Receipt object
        /// </summary>
        /// <param name="adyenReceipt"></param>
        /// <param name="receipt"></param>
        /// <returns></returns>
        private Receipt CreateDefaultReceipt(PaymentReceipt adyenReceipt, Receipt receipt)
        {
            // line and previousName live outside both loops, so a name read in one output text can
            // still pair with a key or value in a later one. line also carries state between
            // AlignLineAndCreateLine calls through its ref parameter.
            var line = string.Empty;
            var previousName = string.Empty;
            var lengthPerLine = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);

            try
            {
                foreach (var output in adyenReceipt.OutputContent.OutputText)
                {
                    var textweight = TextWeight.NORMAL;

                    if (output.CharacterStyle == CharacterStyleType.Bold)
                    {
                        textweight = TextWeight.BOLD;
                    }

                    // Each text is query-string-like, so splitting on both separators gives
                    // alternating tokens: "name=Total&value=10.00" becomes ["name", "Total",
                    // "value", "10.00"].
                    var arry = output.Text.Split('=', '&');

                    for (var i = 0; i < arry.Length; i++)
                    {                    
                        if (arry[i] == "name")
                        {
                            // The left side is evaluated first, so i is already advanced when the
                            // right side reads arry[i]. The token after "name" is URL-decoded in
                            // place, and the loop then resumes past it.
                            arry[++i] = HttpUtility.UrlDecode(arry[i]);
                            previousName = arry[i];
                        }
                        else
                        {
                            if (arry[i].Equals("key"))
                            {
                                // Key names are lowercased before matching, but the name, key and
                                // value markers themselves are matched case-sensitively.
                                var key = arry[++i].ToLower();

                                if (key.Equals("cardholderheader") || key.Equals("merchanttitle") || key.Equals("retain") || key.Equals("thanks") || key.Equals("retain"))
                                {
                                    receipt = ReceiptService.AlignLineAndCreateLine(previousName, line, lengthPerLine, textweight, receipt, ref line);

                                    // continue keeps the consumed key token from also being tested
                                    // as a "value" marker below.
                                    continue;
                                }

                                if (key.Equals("dccexpl"))
                                {
                                    // Long explanatory text is split on spaces into lines of the
                                    // set width and appended directly, without going through the
                                    // pending line.
                                    var lines = ReceiptService.SplitStringOnSpace(previousName, lengthPerLine);

                                    receipt.Lines.AddRange(lines);
                                    continue;
                                }

                                if (key.Equals("filler"))
                                {
                                    receipt = ReceiptService.AlignLineAndCreateLine(string.Empty, line, lengthPerLine, receipt, ref line);

                                    continue;
                                }

                                if (key.Equals("refused") || key.Equals("approved") || key.Equals("void"))
                                {
                                    receipt = ReceiptService.AlignLineAndCreateLine(string.Empty, previousName, lengthPerLine, textweight, receipt, ref line);

                                    continue;
                                }
                            }

                            if (arry[i] == "value")
                            {
                                arry[++i] = HttpUtility.UrlDecode(arry[i]);
                                // A value is paired with the most recent name, so name Total and
                                // value 10.00 form one aligned line.
                                receipt = ReceiptService.AlignLineAndCreateLine(previousName, arry[i], lengthPerLine,
                                    textweight, receipt, ref line);
                            }
                        }
                    }
                }
                _pluginLogger.Log(LoggingLevel.INFO, receipt.GetReceiptText());
            }
            catch (Exception e)
            {
                // Swallowing the exception keeps a receipt problem from failing the payment, and
                // the partly built receipt is still returned.
                _pluginLogger.Log(LoggingLevel.ERROR, $"Unable to parse receipt, continuing with transaction. Exception: {e}");
            }

            return receipt;
        }
    }
}
