/*
 * Maps one RECEIPT_ARR_ITEM element onto three string properties, ID, HEBREW_TITLE and VALUE, all
 * kept as text.
 */
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [XmlRoot("RECEIPT_ARR_ITEM")]
    public class RECEIPT_ARR_ITEM
    {
        [XmlElement("ID")]
        public string ID { get; set; }
        [XmlElement("HEBREW_TITLE")]
        public string HEBREW_TITLE { get; set; }
        [XmlElement("VALUE")]
        public string VALUE { get; set; }
    }
}
