/*
 * Maps one RECORD element of a response to a flat object for XmlSerializer, with one property per
 * child element and each element name given explicitly. Amounts, dates, identifiers and EMV data
 * stay as strings. Codes, counts and numeric ids are parsed as int, so the XML text for those must
 * be a valid integer.
 */
using System;
using System.Xml.Serialization;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    /// <summary>
    /// The class can serve as a document root or as the RECORD child of RECORDS, which is how
    /// UGPRESPONSE reaches it.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "RECORD")]
    public class RECORD
    {

        [XmlElement(ElementName = "ACCT_NUM")]
        public string ACCTNUM { get; set; }

        /// <summary>
        /// Because this is an int, an empty or non-numeric INVOICE element makes deserialization
        /// fail. If the element is absent, the property stays 0.
        /// </summary>
        [XmlElement(ElementName = "INVOICE")]
        public int INVOICE { get; set; }

        [XmlElement(ElementName = "PAYMENT_TYPE")]
        public string PAYMENTTYPE { get; set; }

        [XmlElement(ElementName = "COMMAND")]
        public string COMMAND { get; set; }

        /// <summary>
        /// The amount is kept as the raw element text, so no decimal parsing or culture rules apply
        /// here. Any conversion happens wherever the value is read.
        /// </summary>
        [XmlElement(ElementName = "TRANS_AMOUNT")]
        public string TRANSAMOUNT { get; set; }

        [XmlElement(ElementName = "TRANS_DATETIME")]
        public string TRANSDATETIME { get; set; }

        [XmlElement(ElementName = "PROCESSOR_ID")]
        public string PROCESSORID { get; set; }

        /// <summary>
        /// The same int rules apply to the other numeric fields: a missing element reads as 0,
        /// which looks the same as an explicit 0.
        /// </summary>
        [XmlElement(ElementName = "CURRENCY_CODE")]
        public int CURRENCYCODE { get; set; }

        [XmlElement(ElementName = "STATUS_CODE")]
        public int STATUSCODE { get; set; }

        [XmlElement(ElementName = "INSTALLMENT_COUNT")]
        public int INSTALLMENTCOUNT { get; set; }

        [XmlElement(ElementName = "TRANS_ID")]
        public string TRANSID { get; set; }

        [XmlElement(ElementName = "SETTLEMENT_STATUS")]
        public string SETTLEMENTSTATUS { get; set; }

        [XmlElement(ElementName = "ABS_TRAN_TYPE")]
        public int ABSTRANTYPE { get; set; }

        [XmlElement(ElementName = "SITE")]
        public string SITE { get; set; }

        [XmlElement(ElementName = "TERM")]
        public string TERM { get; set; }

        /// <summary>
        /// The EMV tag data is carried as a single opaque string and is not split into tags.
        /// </summary>
        [XmlElement(ElementName = "EMV_TAGS")]
        public string EMVTAGS { get; set; }

        [XmlElement(ElementName = "CREDIT_TERMS")]
        public int CREDITTERMS { get; set; }

        [XmlElement(ElementName = "MERCHID")]
        public int MERCHID { get; set; }

        [XmlElement(ElementName = "ACQ_AUTH_RESULT")]
        public int ACQAUTHRESULT { get; set; }

        [XmlElement(ElementName = "ISSUER_AUTH_RESULT")]
        public int ISSUERAUTHRESULT { get; set; }

        [XmlElement(ElementName = "CREDIT_PLAN_NBR")]
        public int CREDITPLANNBR { get; set; }

        [XmlElement(ElementName = "PROCESSOR_ACQUIRER_ID")]
        public int PROCESSORACQUIRERID { get; set; }

        [XmlElement(ElementName = "CARD_BRAND")]
        public int CARDBRAND { get; set; }

        [XmlElement(ElementName = "PROCESSOR_ISSUER")]
        public int PROCESSORISSUER { get; set; }

        [XmlElement(ElementName = "PRV_DATA_S_40")]
        public int PRVDATAS40 { get; set; }
    }
}
