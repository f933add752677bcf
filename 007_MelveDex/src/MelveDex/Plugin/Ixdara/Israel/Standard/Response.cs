/*
 * Describes the shape of a RESPONSE XML document for XmlSerializer: a root element made of plain
 * string fields, plus a TRANSACTIONS element that holds one TRAN_DETAILS child. The C# property
 * names drop the underscores, while the ElementName values keep the XML names, so RESULTCODE maps
 * to RESULT_CODE.
 */
using System.Xml.Serialization;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    /// <summary>
    /// IsNullable = false on every property tells XmlSerializer to leave out a null value when
    /// writing, rather than writing an element marked as nil.
    /// </summary>
    [XmlRoot(ElementName = "RESPONSE")]
    public class RESPONSE
    {

        [XmlElement(ElementName = "FUNCTION_GROUP", IsNullable = false)]
        public string FUNCTIONGROUP { get; set; }

        [XmlElement(ElementName = "COMMAND", IsNullable = false)]
        public string COMMAND { get; set; }

        [XmlElement(ElementName = "SESSION_ID", IsNullable = false)]
        public string SESSIONID { get; set; }

        [XmlElement(ElementName = "TRAINING_MODE", IsNullable = false)]
        public string TRAININGMODE { get; set; }

        [XmlElement(ElementName = "EVENT", IsNullable = false)]
        public string EVENT { get; set; }

        [XmlElement(ElementName = "GW_CODE", IsNullable = false)]
        public string GWCODE { get; set; }

        [XmlElement(ElementName = "EVENT_TIME", IsNullable = false)]
        public string EVENTTIME { get; set; }

        [XmlElement(ElementName = "MAC", IsNullable = false)]
        public string MAC { get; set; }

        /// <summary>
        /// The only property here that is not a string; it is deserialized into the nested
        /// TRANSACTIONS class below.
        /// </summary>
        [XmlElement(ElementName = "TRANSACTIONS", IsNullable = false)]
        public TRANSACTIONS TRANSACTIONS { get; set; }

        [XmlElement(ElementName = "GW_RESP", IsNullable = false)]
        public string GWRESP { get; set; }

        [XmlElement(ElementName = "RESULT_CODE", IsNullable = false)]
        public string RESULTCODE { get; set; }

        [XmlElement(ElementName = "POS_TEXT", IsNullable = false)]
        public string POSTEXT { get; set; }

        [XmlElement(ElementName = "AGGREGATED_CODE", IsNullable = false)]
        public string AGGREGATEDCODE { get; set; }
    }

    [XmlRoot(ElementName = "TRANSACTIONS")]
    public class TRANSACTIONS
    {
        /// <summary>
        /// A single property rather than a collection, so this model holds one TRAN_DETAILS element
        /// per TRANSACTIONS element.
        /// </summary>
        [XmlElement(ElementName = "TRAN_DETAILS", IsNullable = false)]
        public TRANDETAILS TRANDETAILS { get; set; }
    }
}
