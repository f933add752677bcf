/*
 * Maps a VoucherDetails XML document to one object for XmlSerializer, with one property per child
 * element and each element name spelled out in its attribute, equal to the property's name. All
 * properties are strings, so amounts, dates, counts and flags arrive as the exact text in the XML
 * and must be parsed by whoever reads them. An element missing from the input leaves its property
 * null, and the serializer skips undeclared elements rather than failing.
 */
using System.Xml.Serialization;

namespace MelveDex.Plugin.Ixdara.UK.Standard.Communication
{
    /// <summary>
    /// The root must be named VoucherDetails exactly, since XmlSerializer matches names
    /// case-sensitively and rejects any other root. The class relies on its implicit parameterless
    /// constructor, which the serializer needs to create it.
    /// </summary>
    [XmlRoot(ElementName = "VoucherDetails")]
    public class UKReceiptData
    {
        /// <summary>
        /// Because ElementName is given explicitly, renaming a property leaves the XML name
        /// unchanged; changing the string instead changes which element fills it.
        /// </summary>
        [XmlElement(ElementName = "TrainingMode")]
        public string TrainingMode { get; set; }

        [XmlElement(ElementName = "ReceiptType")]
        public string ReceiptType { get; set; }

        [XmlElement(ElementName = "Header")]
        public string Header { get; set; }

        [XmlElement(ElementName = "PTID")]
        public string PTID { get; set; }

        [XmlElement(ElementName = "TID")]
        public string TID { get; set; }

        [XmlElement(ElementName = "MID")]
        public string MID { get; set; }

        [XmlElement(ElementName = "MkTransactionID")]
        public string MkTransactionID { get; set; }

        /// <summary>
        /// The date and time stay as raw text and no format is checked, so a bad value only fails
        /// where it is converted.
        /// </summary>
        [XmlElement(ElementName = "TxnDateTime")]
        public string TxnDateTime { get; set; }

        [XmlElement(ElementName = "CardScheme")]
        public string CardScheme { get; set; }

        [XmlElement(ElementName = "PAN")]
        public string PAN { get; set; }

        [XmlElement(ElementName = "TxnType")]
        public string TxnType { get; set; }

        [XmlElement(ElementName = "CaptureMethod")]
        public string CaptureMethod { get; set; }

        [XmlElement(ElementName = "CustomerPresent")]
        public string CustomerPresent { get; set; }

        [XmlElement(ElementName = "ECommerce")]
        public string ECommerce { get; set; }

        [XmlElement(ElementName = "ContAuth")]
        public string ContAuth { get; set; }

        [XmlElement(ElementName = "AccountOnFile")]
        public string AccountOnFile { get; set; }

        [XmlElement(ElementName = "PinEntered")]
        public string PinEntered { get; set; }

        [XmlElement(ElementName = "CreditDebitMessage")]
        public string CreditDebitMessage { get; set; }

        [XmlElement(ElementName = "CurrencySymbol")]
        public string CurrencySymbol { get; set; }

        [XmlElement(ElementName = "CurrencyAbbreviation")]
        public string CurrencyAbbreviation { get; set; }

        /// <summary>
        /// Amount, Cashback and Total are read independently; nothing here computes Total from the
        /// other two or checks that they agree.
        /// </summary>
        [XmlElement(ElementName = "Amount")]
        public string Amount { get; set; }

        [XmlElement(ElementName = "Cashback")]
        public string Cashback { get; set; }

        [XmlElement(ElementName = "Total")]
        public string Total { get; set; }

        [XmlElement(ElementName = "CVM")]
        public string CVM { get; set; }

        [XmlElement(ElementName = "KeepText1")]
        public string KeepText1 { get; set; }

        [XmlElement(ElementName = "KeepText2")]
        public string KeepText2 { get; set; }

        [XmlElement(ElementName = "EFTSN")]
        public string EFTSN { get; set; }

        [XmlElement(ElementName = "AuthCode")]
        public string AuthCode { get; set; }

        [XmlElement(ElementName = "Reference")]
        public string Reference { get; set; }

        [XmlElement(ElementName = "AID")]
        public string AID { get; set; }

        [XmlElement(ElementName = "AC")]
        public string AC { get; set; }

        [XmlElement(ElementName = "AppEff")]
        public string AppEff { get; set; }

        [XmlElement(ElementName = "AppSeq")]
        public string AppSeq { get; set; }

        [XmlElement(ElementName = "AppExp")]
        public string AppExp { get; set; }

        [XmlElement(ElementName = "CardHolder")]
        public string CardHolder { get; set; }

        [XmlElement(ElementName = "CardAVN")]
        public string CardAVN { get; set; }

        [XmlElement(ElementName = "Footer")]
        public string Footer { get; set; }

        /// <summary>
        /// Flags such as GratuityBoxRequired, AuthOnly and DisableCurrencySymbol are strings rather
        /// than bool, so any text is accepted and the reader decides which values mean true.
        /// </summary>
        [XmlElement(ElementName = "GratuityBoxRequired")]
        public string GratuityBoxRequired { get; set; }

        [XmlElement(ElementName = "ExtendedReceipt")]
        public string ExtendedReceipt { get; set; }

        [XmlElement(ElementName = "DisableCurrencySymbol")]
        public string DisableCurrencySymbol { get; set; }

        [XmlElement(ElementName = "AuthOnly")]
        public string AuthOnly { get; set; }

        [XmlElement(ElementName = "CardSchemePrintText")]
        public string CardSchemePrintText { get; set; }

        /// <summary>
        /// PrintAttempts is text too, so a count must be parsed before any numeric comparison.
        /// </summary>
        [XmlElement(ElementName = "PrintAttempts")]
        public string PrintAttempts { get; set; }

        [XmlElement(ElementName = "ContactlessMSD")]
        public string ContactlessMSD { get; set; }

        [XmlElement(ElementName = "TokenID")]
        public string TokenID { get; set; }

        [XmlElement(ElementName = "TokenRegistrationResult")]
        public string TokenRegistrationResult { get; set; }

        [XmlElement(ElementName = "TokenRegistrationOnly")]
        public string TokenRegistrationOnly { get; set; }

        [XmlElement(ElementName = "ARC")]
        public string ARC { get; set; }

        /// <summary>
        /// ExpiryDate is separate from AppExp, and each is filled only from its own element.
        /// </summary>
        [XmlElement(ElementName = "ExpiryDate")]
        public string ExpiryDate { get; set; }

        /// <summary>
        /// Duplicate is a string flag, read the same way as the other text flags.
        /// </summary>
        [XmlElement(ElementName = "Duplicate")]
        public string Duplicate { get; set; }

        [XmlElement(ElementName = "Gratuity")]
        public string Gratuity { get; set; }

        [XmlElement(ElementName = "OfflineSpendAmount")]
        public string OfflineSpendAmount { get; set; }

        [XmlElement(ElementName = "CryptoTxnType")]
        public string CryptoTxnType { get; set; }

        [XmlElement(ElementName = "CID")]
        public string CID { get; set; }

        /// <summary>
        /// The short-named fields from here down to UN hold the untranslated element text, and
        /// nothing in this class decodes them.
        /// </summary>
        [XmlElement(ElementName = "CVMR")]
        public string CVMR { get; set; }

        [XmlElement(ElementName = "TSI")]
        public string TSI { get; set; }

        [XmlElement(ElementName = "TVR")]
        public string TVR { get; set; }

        [XmlElement(ElementName = "IACDef")]
        public string IACDef { get; set; }

        [XmlElement(ElementName = "IACDen")]
        public string IACDen { get; set; }

        [XmlElement(ElementName = "IACOnl")]
        public string IACOnl { get; set; }

        [XmlElement(ElementName = "AIP")]
        public string AIP { get; set; }

        [XmlElement(ElementName = "TACDen")]
        public string TACDen { get; set; }

        [XmlElement(ElementName = "TACDef")]
        public string TACDef { get; set; }

        [XmlElement(ElementName = "TACOnl")]
        public string TACOnl { get; set; }

        [XmlElement(ElementName = "TDOL")]
        public string TDOL { get; set; }

        [XmlElement(ElementName = "DDOL")]
        public string DDOL { get; set; }

        [XmlElement(ElementName = "MCC")]
        public string MCC { get; set; }

        [XmlElement(ElementName = "CAPK")]
        public string CAPK { get; set; }

        [XmlElement(ElementName = "IAD")]
        public string IAD { get; set; }

        [XmlElement(ElementName = "ATC")]
        public string ATC { get; set; }

        [XmlElement(ElementName = "UN")]
        public string UN { get; set; }

        [XmlElement(ElementName = "TCtry")]
        public string TCtry { get; set; }

        /// <summary>
        /// AmtO is a string like Amount, with no numeric conversion.
        /// </summary>
        [XmlElement(ElementName = "AmtO")]
        public string AmtO { get; set; }

        [XmlElement(ElementName = "TransactionCurrencyCode")]
        public string TransactionCurrencyCode { get; set; }

        [XmlElement(ElementName = "CharitableDonation")]
        public string CharitableDonation { get; set; }

        [XmlElement(ElementName = "CharitableDonationReceiptText")]
        public string CharitableDonationReceiptText { get; set; }

        [XmlElement(ElementName = "FloorLimit")]
        public string FloorLimit { get; set; }

        /// <summary>
        /// IssueNo is the last mapped element; a new receipt field needs its own property with its
        /// own XmlElement attribute.
        /// </summary>
        [XmlElement(ElementName = "IssueNo")]
        public string IssueNo { get; set; }
    }
}
