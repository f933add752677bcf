// Replacement for the acquirer's gift card (Ernex) API SDK: the receipt read from the host's XML
// reply, <response><receipt>…</receipt></response>, with per-card-code records under <CardCodes>.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Moneris
{
    public class ErnexReceipt
    {
        private readonly XElement receipt;

        public ErnexReceipt(string xml)
        {
            receipt = XDocument.Parse(xml).Root?.Element("receipt") ?? new XElement("receipt");
        }

        private ErnexReceipt(XElement receipt)
        {
            this.receipt = receipt;
        }

        internal static ErnexReceipt Error(string message) =>
            new ErnexReceipt(new XElement("receipt", new XElement("Message", message), new XElement("Complete", "false"), new XElement("TimedOut", "true")));

        private string Value(string name) => receipt.Element(name)?.Value;

        private XElement Card(string cardCode) =>
            receipt.Element("CardCodes")?.Elements("CardCode").FirstOrDefault(c => (string)c.Attribute("code") == cardCode);

        private string CardValue(string cardCode, string name) => Card(cardCode)?.Element(name)?.Value;

        private XElement Record(string cardCode, string recordType) =>
            Card(cardCode)?.Elements("RecordType").FirstOrDefault(r => (string)r.Attribute("code") == recordType);

        public string GetResponseCode() => Value("ResponseCode");
        public string GetMessage() => Value("Message");
        public string GetComplete() => Value("Complete");
        public string GetTimedOut() => Value("TimedOut");
        public string GetReceiptId() => Value("ReceiptId");
        public string GetReferenceNum() => Value("ReferenceNum");
        public string GetTxnNumber() => Value("TxnNumber");
        public string GetTransType() => Value("TransType");
        public string GetTransDate() => Value("TransDate");
        public string GetTransTime() => Value("TransTime");
        public string GetHostReferenceNum() => Value("HostReferenceNum");
        public string GetCardHolderName() => Value("CardHolderName");
        public string GetDisplayText() => Value("DisplayText");
        public string GetReceiptText() => Value("ReceiptText");
        public string GetCurrentBalance() => Value("CurrentBalance");
        public string GetInitialBalance() => Value("InitialBalance");
        public string GetRemainingBalance() => Value("RemainingBalance");
        public string GetInitialAmount() => Value("InitialAmount");
        public string GetActivationCharge() => Value("ActivationCharge");
        public string GetBenefit() => Value("Benefit");
        public string GetLanguage() => Value("Language");
        public string GetCardStatus() => Value("CardStatus");
        public string GetBatchNo() => Value("BatchNo");
        public string GetVoucherText() => Value("VoucherText");
        public string GetVoucherType() => Value("VoucherType");
        public string GetTransCardCode() => Value("TransCardCode");
        public string GetTransCardType() => Value("TransCardType");
        public string GetStatusCode() => Value("StatusCode");
        public string GetStatusMessage() => Value("StatusMessage");
        public string GetErrorCode() => Value("ErrorCode");
        public string GetErrorMessage() => Value("ErrorMessage");
        public string GetHostTotals() => Value("HostTotals");

        public List<string> GetCardCodes() =>
            receipt.Element("CardCodes")?.Elements("CardCode").Select(c => (string)c.Attribute("code")).ToList() ?? new List<string>();

        public List<string> GetRecordType(string cardCode) =>
            Card(cardCode)?.Elements("RecordType").Select(r => (string)r.Attribute("code")).ToList() ?? new List<string>();

        public string GetInfoPromptText(string cardCode, string recordType) => Record(cardCode, recordType)?.Element("InfoPromptText")?.Value;
        public string GetCardDescription(string cardCode, string recordType) => Record(cardCode, recordType)?.Element("CardDescription")?.Value;

        public string GetMaskedPan(string cardCode) => CardValue(cardCode, "MaskedPan");
        public string GetCardCardType(string cardCode) => CardValue(cardCode, "CardType");
        public string GetInitialAmountPrompt(string cardCode) => CardValue(cardCode, "InitialAmountPrompt");
        public string GetCheckMod10(string cardCode) => CardValue(cardCode, "CheckMod10");
        public string GetCheckLanguage(string cardCode) => CardValue(cardCode, "CheckLanguage");
        public string GetCVCPrompt(string cardCode) => CardValue(cardCode, "CVCPrompt");
        public string GetInfoPrompt(string cardCode) => CardValue(cardCode, "InfoPrompt");
        public string GetRefundAllowed(string cardCode) => CardValue(cardCode, "RefundAllowed");
        public string GetCardLengthMinimum(string cardCode) => CardValue(cardCode, "CardLengthMinimum");
        public string GetCardLengthMaximum(string cardCode) => CardValue(cardCode, "CardLengthMaximum");
        public string GetLowBIN1(string cardCode) => CardValue(cardCode, "LowBIN1");
        public string GetLowBIN2(string cardCode) => CardValue(cardCode, "LowBIN2");
        public string GetLowBIN3(string cardCode) => CardValue(cardCode, "LowBIN3");
        public string GetLowBIN4(string cardCode) => CardValue(cardCode, "LowBIN4");
        public string GetHighBIN1(string cardCode) => CardValue(cardCode, "HighBIN1");
        public string GetHighBIN2(string cardCode) => CardValue(cardCode, "HighBIN2");
        public string GetHighBIN3(string cardCode) => CardValue(cardCode, "HighBIN3");
        public string GetHighBIN4(string cardCode) => CardValue(cardCode, "HighBIN4");
    }
}
