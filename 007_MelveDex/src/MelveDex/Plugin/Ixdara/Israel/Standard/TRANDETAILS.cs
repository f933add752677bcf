/*
 * Maps a TRAN_DETAILS element for XmlSerializer. Every property is a string, so amounts,
 * timestamps, currency and payment counts are read as raw text and never fail numeric parsing.
 * Element names are matched case-sensitively: "Operation" must appear in that exact mixed case,
 * unlike the upper-case names around it.
 */
using System.Xml.Serialization;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    [XmlRoot(ElementName = "TRAN_DETAILS")]
    public class TRANDETAILS
    {
        [XmlElement(ElementName = "UID")]
        public string UID { get; set; }

        [XmlElement(ElementName = "Operation")]
        public string Operation { get; set; }

        [XmlElement(ElementName = "MTI")]
        public string MTI { get; set; }

        [XmlElement(ElementName = "PROCESSOR_ERROR")]
        public string PROCESSORERROR { get; set; }

        [XmlElement(ElementName = "MASKED_PAN")]
        public string MASKEDPAN { get; set; }

        [XmlElement(ElementName = "BRAND")]
        public string BRAND { get; set; }

        [XmlElement(ElementName = "CREDIT_TERMS")]
        public string CREDITTERMS { get; set; }

        /// <summary>
        /// The amount is kept as it appears in the XML, without conversion or scaling.
        /// </summary>
        [XmlElement(ElementName = "TRANSACTION_AMOUNT")]
        public string TRANSACTIONAMOUNT { get; set; }

        [XmlElement(ElementName = "TRAN_TIME_STAMP")]
        public string TRANTIMESTAMP { get; set; }

        [XmlElement(ElementName = "ORIGINAL_CURRENCY")]
        public string ORIGINALCURRENCY { get; set; }

        [XmlElement(ElementName = "TRANS_ID")]
        public string TRANSID { get; set; }

        [XmlElement(ElementName = "TRAN_TYPE")]
        public string TRANTYPE { get; set; }

        [XmlElement(ElementName = "DEFER_MONTHS")]
        public string DEFERMONTHS { get; set; }

        /// <summary>
        /// The payment count and index are kept as text, so zero-padded values such as "002" keep
        /// their padding.
        /// </summary>
        [XmlElement(ElementName = "PAYMENTS_NUMBER")]
        public string PAYMENTSNUMBER { get; set; }

        [XmlElement(ElementName = "INDEX_PAYMENTS")]
        public string INDEXPAYMENTS { get; set; }
    }
}
