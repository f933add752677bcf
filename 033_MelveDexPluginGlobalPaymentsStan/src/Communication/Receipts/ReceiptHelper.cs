/*
 * Helpers shared by receipt and report building. They split response strings into a tag
 * dictionary, choose English or French label text, and read tags with an empty-string default.
 */
using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.GlobalPayments.Standard.Communication.Receipts
{
    internal class ReceiptHelper
    {
        internal static Dictionary<string, string> SplitGlobalPaymentsResponse(IEnumerable<string> gpResponse)
        {
            Dictionary<string, string> tagValuePairs = new Dictionary<string, string>();
            foreach (var response in gpResponse)
            {
                // Each entry is split after its third character, so "1041250" gives tag "104" and
                // value "1250". An entry shorter than three characters throws, and an entry of
                // exactly three gives an empty value.
                var tag = response.Substring(0, 3);
                var value = response.Substring(3);

                // Add throws on a repeated tag, so each tag may appear only once per response.
                tagValuePairs.Add(tag, value);
            }

            return tagValuePairs;
        }

        internal static IReceiptFields GetReceiptFieldsInstance(Dictionary<string, string> tagValuePairs, ReceiptType receiptType, ISettingsService settingsService)
        {
            if( receiptType == ReceiptType.Customer)
            {
                var receiptLanguage = GetValue(tagValuePairs, "303");
                // For customer copies, tag 303 equal to "1" selects French; any other value, or a
                // missing tag, selects English.
                return receiptLanguage == "1" ? (IReceiptFields)new ReceiptFieldsFrench() : (IReceiptFields)new ReceiptFieldsEnglish();
            }
            var language = settingsService.GetValueString(SettingType.Language);
            return ReceiptFieldsMapper.GetMerchantLanguage(language) == ReceiptFieldsMapper.Language.French? (IReceiptFields)new ReceiptFieldsFrench() : (IReceiptFields)new ReceiptFieldsEnglish();
        }

        internal static string GetValue(Dictionary<string, string> tagValuePairs, string key)
        {
            if (!tagValuePairs.TryGetValue(key, out var val))
            {
                return string.Empty;
            }
            return val;
        }
    }
}
