/*
 * Holds a reply read back from POSResponse XML by XmlSerializer, one property per child element of
 * the same name. Elements that are absent leave the property at its default: null for strings, 0
 * for the numeric fields and false for the flags, so a missing amount cannot be told apart from a
 * zero one.
 */
using System.Xml.Serialization;

namespace MelveDex.Plugin.FreedomPay.Model
{
    [XmlRoot(ElementName = "POSResponse")]
    public class POSResponse
    {
        /// <summary>
        /// RequestGuid, TransactionId and RequestId are kept as plain strings, so no format check
        /// happens while reading them.
        /// </summary>
        [XmlElement(ElementName = "RequestGuid")]
        public string RequestGuid { get; set; }

        [XmlElement(ElementName = "TransactionId")]
        public string TransactionId { get; set; }

        [XmlElement(ElementName = "RequestId")]
        public string RequestId { get; set; }

        /// <summary>
        /// Non-nullable amounts: element text must parse as an xsd decimal, such as 12.50, or
        /// deserialization fails; absent ones read as 0.
        /// </summary>
        [XmlElement(ElementName = "AccountBalance")]
        public decimal AccountBalance { get; set; }

        [XmlElement(ElementName = "ApprovedAmount")]
        public decimal ApprovedAmount { get; set; }

        [XmlElement(ElementName = "TipAmount")]
        public decimal TipAmount { get; set; }

        [XmlElement(ElementName = "TaxAmount")]
        public decimal TaxAmount { get; set; }

        [XmlElement(ElementName = "ApprovalCode")]
        public string ApprovalCode { get; set; }

        [XmlElement(ElementName = "MaskedCardNumber")]
        public string MaskedCardNumber { get; set; }

        [XmlElement(ElementName = "CardType")]
        public string CardType { get; set; }

        [XmlElement(ElementName = "NameOnCard")]
        public string NameOnCard { get; set; }

        [XmlElement(ElementName = "IssuerName")]
        public string IssuerName { get; set; }

        [XmlElement(ElementName = "ExpiryDate")]
        public string ExpiryDate { get; set; }

        [XmlElement(ElementName = "MerchantReferenceCode")]
        public string MerchantReferenceCode { get; set; }

        [XmlElement(ElementName = "SignatureFormat")]
        public string SignatureFormat { get; set; }

        [XmlElement(ElementName = "Signature")]
        public string Signature { get; set; }

        /// <summary>
        /// Flags accept the XML boolean forms true, false, 1 or 0; any other text makes
        /// deserialization fail.
        /// </summary>
        [XmlElement(ElementName = "DCCAccepted")]
        public bool DCCAccepted { get; set; }

        [XmlElement(ElementName = "EntryMode")]
        public string EntryMode { get; set; }

        [XmlElement(ElementName = "ChipData")]
        public string ChipData { get; set; }

        /// <summary>
        /// ReceiptText is kept exactly as received, with no splitting into lines here.
        /// </summary>
        [XmlElement(ElementName = "ReceiptText")]
        public string ReceiptText { get; set; }

        [XmlElement(ElementName = "PinVerified")]
        public bool PinVerified { get; set; }

        [XmlElement(ElementName = "DeviceVerified")]
        public bool DeviceVerified { get; set; }

        [XmlElement(ElementName = "SignatureRequired")]
        public bool SignatureRequired { get; set; }

        [XmlElement(ElementName = "CashBackAmount")]
        public decimal CashBackAmount { get; set; }

        [XmlElement(ElementName = "Decision")]
        public string Decision { get; set; }

        /// <summary>
        /// ErrorCode must hold integer text; an element with other content makes deserialization
        /// fail, and an absent one reads as 0.
        /// </summary>
        [XmlElement(ElementName = "ErrorCode")]
        public int ErrorCode { get; set; }

        [XmlElement(ElementName = "Message")]
        public string Message { get; set; }

        [XmlElement(ElementName = "Currency")]
        public string Currency { get; set; }

        [XmlElement(ElementName = "Token")]
        public string Token { get; set; }

        [XmlElement(ElementName = "Brand")]
        public string Brand { get; set; }

        [XmlElement(ElementName = "Network")]
        public string Network { get; set; }
    }
}
