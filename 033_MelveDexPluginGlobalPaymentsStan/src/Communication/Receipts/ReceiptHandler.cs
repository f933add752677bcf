/*
 * Builds a printable transaction receipt from a payment response in which each string is a
 * three-character tag followed by its value. ProcessReceipt turns the response into a tag
 * dictionary and picks the label language for the receipt type. It then appends lines section by
 * section through the Add* helpers. Each helper reads tags through GetValue and writes into the
 * same Receipt. The helpers read the shared _receiptFields, so ProcessReceipt or the constructor
 * must have set it before they run. Merchant copies get extra lines: merchant ID, a signature line
 * and endorsement text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.GlobalPayments.Standard.Communication.Receipts
{
    internal class ReceiptHandler : IReceiptHandler
    {
        private ISettingsService _settingsService;
        /// <summary>
        /// Label text set. ProcessReceipt replaces it on every call, so a value passed to the
        /// constructor only matters when the internal helpers are called on their own.
        /// </summary>
        private IReceiptFields _receiptFields;
        /// <summary>
        /// Currency code printed under the amount lines; it comes from the constructor, not from
        /// the response tags.
        /// </summary>
        private CurrencyCode _currency;
        /// <summary>
        /// Re-read from settings on every access, so a changed line width applies to the next line
        /// built. Every centering, alignment and padding step depends on it.
        /// </summary>
        private int _receiptWidth => _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
        
        internal ReceiptHandler(ISettingsService settingsService, CurrencyCode currency, IReceiptFields receiptFieldsLanguage = null)
        {
            _settingsService = settingsService;
            _currency = currency;
            // A null receiptFieldsLanguage leaves _receiptFields unset until ProcessReceipt
            // assigns it.
            if (receiptFieldsLanguage != null)
            {
                _receiptFields = receiptFieldsLanguage;
            }
        }

        public Receipt ProcessReceipt(string[] gpResponse, ReceiptType receiptType)
        {
            Receipt receipt = new Receipt(receiptType);
            // Throws if any entry is shorter than three characters or if two entries share a tag
            // (see ReceiptHelper.SplitGlobalPaymentsResponse).
            Dictionary<string, string> tagValuePairs = ReceiptHelper.SplitGlobalPaymentsResponse(gpResponse);
            // Must run before the helpers below, since they all read _receiptFields. Customer
            // copies take their language from tag 303, other copies from the merchant language
            // setting.
            _receiptFields = ReceiptHelper.GetReceiptFieldsInstance(tagValuePairs, receiptType, _settingsService);
            receipt.Lines.Add(new ReceiptLine());
            AddReceiptHeader(ref receipt, tagValuePairs);
            receipt.Lines.Add(new ReceiptLine());

            AddTransactionTypeHeader(ref receipt, tagValuePairs);
            AddDemoIndicatorIfNeeded(ref receipt, tagValuePairs);
            receipt.Lines.Add(new ReceiptLine());

            // Tag 136 supplies the label for tag 137's value. The line is skipped when 137 is
            // empty, but an empty 136 still leaves the ": " prefix.
            AddValueIfPresent(ref receipt, tagValuePairs, "137", GetValue(tagValuePairs, "136") + ": ");
            AddMerchantIdIfNeeded(ref receipt, tagValuePairs);
            // Tag 112 is zero-padded to ten digits before the label is prepended, and the whole
            // line is then right-aligned to the width. For example, 42 becomes 0000000042, and a
            // missing tag prints as ten zeros.
            receipt.Lines.Add(new ReceiptLine(
                (_receiptFields.Reference + ": " + GetValue(tagValuePairs, "112")
                    .PadLeft(10,'0')).PadLeft(_receiptWidth)
                ));
            // Tag 500 is zero-padded to three digits (7 becomes 007) and set against the SEQ text,
            // which is empty when tag 113 is absent.
            receipt.Lines.Add(new ReceiptLine(
                 ReceiptService.AlignLine( 
                _receiptFields.BatchNo + ": " + GetValue(tagValuePairs, "500")
                    .PadLeft(3,'0')
                , GetSeqIfPresent(tagValuePairs),_receiptWidth)));
            // There is no empty check before parsing here, so a missing or malformed tag 102 or
            // 103 makes ParseExact throw a FormatException.
            AddDateTime(ref receipt, tagValuePairs);

            AddValueIfPresent(ref receipt, tagValuePairs, "407", "AVS: ");
            AddValueIfPresent(ref receipt, tagValuePairs, "004", _receiptFields.Inv + ": ");
            AddValueIfPresent(ref receipt, tagValuePairs, "111", "PO#: ");
            AddValueIfPresent(ref receipt, tagValuePairs, "400", _receiptFields.ApprovalCode + ": ");

            AddCardInfo(ref receipt, tagValuePairs);
            // Tag 302's value is joined directly to the entry mode text; no separator is added
            // here.
            string cardEntryModeText = ReceiptFieldsMapper.GetCardEntryModeText(GetValue(tagValuePairs, "306"), _receiptFields);
            receipt.Lines.Add(new ReceiptLine(GetValue(tagValuePairs, "302") + cardEntryModeText));
            receipt.Lines.Add(new ReceiptLine());

            AddAmount(ref receipt, tagValuePairs);
            receipt.Lines.Add(new ReceiptLine(_currency.ToString().PadLeft(_receiptWidth)) { TextSize = TextSize.LARGE});

            // The status line reads "tag 403 - status text - tag 401". Empty tags still leave
            // their " - " separators.
            string result = ReceiptFieldsMapper.GetTransactionStatusText(GetValue(tagValuePairs, "101"), _receiptFields);
            receipt.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(
                GetValue(tagValuePairs, "403") + " - " + result + " - " + GetValue(tagValuePairs, "401"),_receiptWidth)));
            receipt.Lines.Add(new ReceiptLine());

            // The signature and endorsement helpers add nothing for non-merchant copies, so only
            // merchant copies carry that text between these blank lines.
            AddSignatureLineIfNeeded(ref receipt, tagValuePairs);
            // Tag 311 is added even when empty, which gives a blank line.
            receipt.Lines.Add(new ReceiptLine(GetValue(tagValuePairs, "311")));
            AddValueIfPresent(ref receipt, tagValuePairs, "308", "AID: ");
            AddValueIfPresent(ref receipt, tagValuePairs, "309", "TVR: ");
            AddValueIfPresent(ref receipt, tagValuePairs, "310", "TSI: ");
            AddValueIfPresent(ref receipt, tagValuePairs, "318", "TTQ: ");
            receipt.Lines.Add(new ReceiptLine());

            AddEndorsementLines(ref receipt, tagValuePairs);
            receipt.Lines.Add(new ReceiptLine());

            AddReceiptFooter(ref receipt, tagValuePairs);

            receipt.Lines.Add(new ReceiptLine());
            // The copy label depends only on receiptType and the chosen language set.
            string receiptCopyText = ReceiptFieldsMapper.GetReceiptCopyText(receiptType, _receiptFields);
            receipt.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(receiptCopyText, _receiptWidth)));

            receipt.Lines.Add(new ReceiptLine());
            receipt.Mandatory = true;

            return receipt;
        }

        /// <summary>
        /// The heading text is derived from the transaction type (tag 100), card type (tag 300) and
        /// tag 134 together, then centered in bold large text.
        /// </summary>
        internal void AddTransactionTypeHeader(ref Receipt receipt, Dictionary<string,string> tagValuePairs)
        {
            string txType = GetValue(tagValuePairs, "100");
            string cardType = GetValue(tagValuePairs, "300");
            string reset = GetValue(tagValuePairs, "134");
            string text = ReceiptFieldsMapper.GetTransactionTypeText(txType, cardType, reset, _receiptFields);

            text = ReceiptService.CenterLine(text, _receiptWidth);
            receipt.Lines.Add(new ReceiptLine(text)
            {
                TextWeight = TextWeight.BOLD,
                TextSize = TextSize.LARGE
            });
        }

        /// <summary>
        /// Prints the demo banner only when tag 600 is exactly "1". Any other value, including a
        /// missing tag, prints nothing.
        /// </summary>
        internal void AddDemoIndicatorIfNeeded(ref Receipt receipt, Dictionary<string,string> tagValuePairs)
        {
            var demo = GetValue(tagValuePairs, "600");
            if (demo == "1")
            {
                receipt.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(_receiptFields.DemoMode, _receiptWidth))
                {
                    TextWeight = TextWeight.BOLD,
                    TextSize = TextSize.LARGE
                });
            }
        }

        /// <summary>
        /// Merchant copies only. The ID line is printed even when tag 602 is empty.
        /// </summary>
        internal void AddMerchantIdIfNeeded(ref Receipt receipt, Dictionary<string,string> tagValuePairs)
        {
            if (receipt.ReceiptType == ReceiptType.Merchant)
            {
                receipt.Lines.Add(new ReceiptLine(_receiptFields.MerchantID + ": " + GetValue(tagValuePairs, "602")));
            }
        }

        /// <summary>
        /// Returns "SEQ: " plus tag 113, or an empty string when the tag is missing, which leaves
        /// the right side of the batch line blank.
        /// </summary>
        internal string GetSeqIfPresent(Dictionary<string,string> tagValuePairs)
        {
            string seq = GetValue(tagValuePairs, "113");
            if(seq != string.Empty)
            {
                return "SEQ: " + seq;
            }
            return seq;
        }

        /// <summary>
        /// Tag 102 holds yyMMdd and tag 103 holds HHmmss. They are joined and parsed as one
        /// twelve-digit value, then written as MM/dd/yy on the left and HH:mm:ss on the right in
        /// the invariant culture. The parse passes a null provider, so it uses the current culture.
        /// </summary>
        internal void AddDateTime(ref Receipt receipt, Dictionary<string,string> tagValuePairs)
        {
            var dt = DateTime.ParseExact(GetValue(tagValuePairs, "102") + GetValue(tagValuePairs, "103"), "yyMMddHHmmss", null);
            var date = dt.ToString("MM/dd/yy", CultureInfo.InvariantCulture);
            var time = dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            receipt.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(date, time, _receiptWidth)));

        }

        /// <summary>
        /// Card brand text comes from tag 300. A "/" and the account type from tag 305 are appended
        /// only when that account text is non-empty.
        /// </summary>
        internal void AddCardInfo(ref Receipt receipt,Dictionary<string,string> tagValuePairs)
        {
            var brandText = ReceiptFieldsMapper.GetCardTypeText(GetValue(tagValuePairs, "300"));
            var accountText = ReceiptFieldsMapper.GetAccountTypeText(GetValue(tagValuePairs, "305"), _receiptFields);
            
            if (!string.IsNullOrEmpty(accountText))
            {
                brandText += "/" + accountText; 
            }

            receipt.Lines.Add(new ReceiptLine(brandText));
        }

        /// <summary>
        /// Amount tags hold cents: tag 104 "1250" becomes 12.50 and prints as $12.50. The base
        /// amount line is always printed. If tip, cashback, surcharge and tax are all empty and tag
        /// 726 is not "1", the method returns before any total line. Otherwise the present extras
        /// follow in the order tip, cashback, surcharge, tax, and then the total.
        /// </summary>
        internal void AddAmount(ref Receipt receipt, Dictionary<string,string> tagValuePairs)
        {
            var tipStr = GetValue(tagValuePairs, "105");
            var surchargeStr = GetValue(tagValuePairs, "107");
            var cashBackStr = GetValue(tagValuePairs, "106");
            var taxStr = GetValue(tagValuePairs, "108");
            var promptForTip = GetValue(tagValuePairs, "726");

            var baseStr = GetValue(tagValuePairs, "104");
            // A missing base amount prints as zero. Non-numeric text makes Convert.ToDecimal
            // throw.
            decimal baseAmount = string.IsNullOrEmpty(baseStr) ? 0m : Convert.ToDecimal(baseStr) / 100.0m;
            // "F" with no precision uses the current culture's default decimal digit count, and
            // the string-to-decimal conversion also follows the current culture.
            receipt.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Amount, string.Format("${0:F}",baseAmount), _receiptWidth)) { TextSize = TextSize.LARGE});

            if (string.IsNullOrEmpty(tipStr) && string.IsNullOrEmpty(surchargeStr) && string.IsNullOrEmpty(cashBackStr) 
                && string.IsNullOrEmpty(taxStr) && promptForTip != "1")
            {
                return;
            }

            if(!string.IsNullOrEmpty(tipStr))
            {
                decimal tipAmount = Convert.ToDecimal(tipStr) / 100.0m;
                receipt.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Tip.ToUpper(), string.Format("${0:F}",tipAmount), _receiptWidth)) { TextSize = TextSize.LARGE});
            }

            if(!string.IsNullOrEmpty(cashBackStr))
            {
                decimal cashBackAmount = Convert.ToDecimal(cashBackStr) / 100.0m;
                receipt.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Cashback.ToUpper(), string.Format("${0:F}", cashBackAmount), _receiptWidth)) { TextSize = TextSize.LARGE });
            }

            if(!string.IsNullOrEmpty(surchargeStr))
            {
                decimal surchargeAmount = Convert.ToDecimal(surchargeStr) / 100.0m;
                receipt.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Surcharge.ToUpper(), string.Format("${0:F}", surchargeAmount), _receiptWidth)) { TextSize = TextSize.LARGE });
            }

            if(!string.IsNullOrEmpty(taxStr))
            {
                decimal taxAmount = Convert.ToDecimal(taxStr) / 100.0m;
                receipt.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Tax.ToUpper(), string.Format("${0:F}", taxAmount), _receiptWidth)) { TextSize = TextSize.LARGE });
            }

            // When tag 726 is "1", blank tip and total lines are printed for handwriting instead
            // of the tag 109 total. The blank is "$" plus width/2 - 5 underscores using integer
            // division: width 40 gives 15 underscores. A width below 10 makes the count negative,
            // and the string constructor throws.
            if(promptForTip == "1")
            {
                string tipAmount = "$" + new string('_', _receiptWidth/2 - 5);
                
                receipt.Lines.Add(new ReceiptLine());
                receipt.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Tip.ToUpper(), tipAmount, _receiptWidth)) { TextSize = TextSize.LARGE });
                receipt.Lines.Add(new ReceiptLine());
                receipt.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Total.ToUpper(), tipAmount, _receiptWidth)) { TextSize = TextSize.LARGE });
            }
            else
            {
                // The total comes from tag 109, or zero when absent. It is printed as sent, not
                // summed from the lines above.
                var totalStr = GetValue(tagValuePairs, "109");
                decimal totalAmount = string.IsNullOrEmpty(totalStr) ? 0m : Convert.ToDecimal(totalStr) / 100.0m;
                receipt.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Total.ToUpper(), string.Format("${0:F}", totalAmount),_receiptWidth)) { TextSize = TextSize.LARGE});
            }

        }

        /// <summary>
        /// Adds a signature line framed by blank lines, only for merchant copies whose tag 312 is
        /// "2" or "3".
        /// </summary>
        internal void AddSignatureLineIfNeeded(ref Receipt receipt, Dictionary<string,string> tagValuePairs)
        {
            if(receipt.ReceiptType != ReceiptType.Merchant)
            {
                return;
            }
            string cvmResultCode = GetValue(tagValuePairs, "312");
            if (!(cvmResultCode == "2" || cvmResultCode == "3"))
            {
                return;
            }
            // For width 40, "X" plus 35 underscores is 36 characters, left-padded to 38, which
            // leaves two spaces before the X. A width below 5 makes the underscore count negative
            // and throws.
            string signatureLine = ("X" + new string('_', _receiptWidth - 5)).PadLeft(_receiptWidth-2);
            receipt.Lines.Add(new ReceiptLine());
            receipt.Lines.Add(new ReceiptLine(signatureLine));
            receipt.Lines.Add(new ReceiptLine());
        }

        /// <summary>
        /// Header text comes from tags 700 through 706 in order. Each line is centered, and empty
        /// ones are skipped.
        /// </summary>
        internal void AddReceiptHeader(ref Receipt receipt, Dictionary<string, string> tagValuePairs)
        {
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "700");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "701");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "702");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "703");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "704");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "705");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "706");

        }

        /// <summary>
        /// Merchant copies only. The customer language from tag 303 is compared with the merchant
        /// language setting: when they differ, tags 720 to 725 are printed, otherwise tags 714 to
        /// 719.
        /// </summary>
        internal void AddEndorsementLines(ref Receipt receipt, Dictionary<string,string> tagValuePairs)
        {
            if(receipt.ReceiptType != ReceiptType.Merchant)
            {
                return;
            }
            var languageCode = GetValue(tagValuePairs, "303");
            var merchantLanguageString = _settingsService.GetValueString(SettingType.Language);
            if (ReceiptFieldsMapper.GetCustomerLanguage(languageCode) != ReceiptFieldsMapper.GetMerchantLanguage(merchantLanguageString))
            {
                //language text bleeds over, so print alternate lines if multi-lingual customer 
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "720");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "721");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "722");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "723");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "724");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "725");
            }
            else
            {
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "714");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "715");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "716");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "717");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "718");
                AddValueCenteredIfPresent(ref receipt, tagValuePairs, "719");
            }
        }

        /// <summary>
        /// Footer text comes from tags 707 through 713 in order. Each line is centered, and empty
        /// ones are skipped.
        /// </summary>
        internal void AddReceiptFooter(ref Receipt receipt, Dictionary<string,string> tagValuePairs)
        {
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "707");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "708");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "709");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "710");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "711");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "712");
            AddValueCenteredIfPresent(ref receipt, tagValuePairs, "713");
        }

        /// <summary>
        /// An empty or missing value adds no line. Otherwise the prefix is joined directly to the
        /// value, and the line is not centered.
        /// </summary>
        internal void AddValueIfPresent(ref Receipt receipt, Dictionary<string, string> tagValuePairs, string key, string receiptPrefix = "")
        {
            var valueStr = GetValue(tagValuePairs, key);
            if (string.IsNullOrEmpty(valueStr))
            {
                return;
            }
            receipt.Lines.Add(new ReceiptLine(receiptPrefix + valueStr));
        }

        /// <summary>
        /// Same presence rule as AddValueIfPresent, but the value is centered and has no prefix.
        /// </summary>
        internal void AddValueCenteredIfPresent(ref Receipt receipt, Dictionary<string, string> tagValuePairs, string key)
        {
            var valueStr = GetValue(tagValuePairs, key);
            if (string.IsNullOrEmpty(valueStr))
            {
                return;
            }
            receipt.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(valueStr,_receiptWidth)));
        }

        /// <summary>
        /// A missing tag comes back as an empty string, which every presence check in this class
        /// treats as absent.
        /// </summary>
        internal string GetValue(Dictionary<string, string> tagValuePairs, string key)
        {
            return ReceiptHelper.GetValue(tagValuePairs,key);
        }
    }
}
