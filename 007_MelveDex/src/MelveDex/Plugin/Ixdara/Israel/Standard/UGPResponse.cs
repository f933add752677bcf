/*
 * Maps a UGPRESPONSE returned for a record search. It carries the result fields, the SEARCH_FIELDS
 * that were applied and a RECORDS wrapper holding one RECORD. Unlike UGPRESPONSEREPORT, several
 * fields here are int, so those elements must hold valid integers when present.
 */
using System;
using System.Xml.Serialization;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    [Serializable]
    [XmlRoot(ElementName = "UGPRESPONSE")]
    public class UGPRESPONSE
    {

        [XmlElement(ElementName = "FUNCTION_TYPE")]
        public string FUNCTIONTYPE { get; set; }

        [XmlElement(ElementName = "COMMAND")]
        public string COMMAND { get; set; }

        [XmlElement(ElementName = "ACCOUNT")]
        public string ACCOUNT { get; set; }

        [XmlElement(ElementName = "CTROUTD")]
        public string CTROUTD { get; set; }

        /// <summary>
        /// MAX_NUM_RECORDS_RETURNED, RESULT_CODE, STAN, CURRENCY_CODE and NUM_RECORDS_FOUND are
        /// int. An empty or non-numeric value fails deserialization, and a missing element leaves
        /// the value at 0.
        /// </summary>
        [XmlElement(ElementName = "MAX_NUM_RECORDS_RETURNED")]
        public int MAXNUMRECORDSRETURNED { get; set; }

        [XmlElement(ElementName = "RESULT")]
        public string RESULT { get; set; }

        [XmlElement(ElementName = "RESULT_CODE")]
        public int RESULTCODE { get; set; }

        [XmlElement(ElementName = "SITE")]
        public string SITE { get; set; }

        [XmlElement(ElementName = "STAN")]
        public int STAN { get; set; }

        [XmlElement(ElementName = "TERM")]
        public string TERM { get; set; }

        [XmlElement(ElementName = "TRANS_DATETIME")]
        public string TRANSDATETIME { get; set; }

        [XmlElement(ElementName = "SEARCH_FIELDS")]
        public SEARCHFIELDS SEARCHFIELDS { get; set; }

        [XmlElement(ElementName = "CURRENCY_CODE")]
        public int CURRENCYCODE { get; set; }

        [XmlElement(ElementName = "NUM_RECORDS_FOUND")]
        public int NUMRECORDSFOUND { get; set; }

        /// <summary>
        /// Null when the response has no RECORDS element; NUMRECORDSFOUND is parsed separately from
        /// this element.
        /// </summary>
        [XmlElement(ElementName = "RECORDS")]
        public RECORDS RECORDS { get; set; }

        [XmlElement(ElementName = "TRANS_ID")]
        public string TRANSID { get; set; }
    }
}
