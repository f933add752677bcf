/*
 * Model for the SESSION/REPLACE_ITEMS request; it has the same fields and LINE_ITEMS structure as
 * ADD_LINE_ITEM and differs only in COMMAND.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct.SessionCommands
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class REPLACE_ITEMS : Transaction
    {
        [System.Xml.Serialization.XmlElement("CURRENCY", Order = 7)]
        public string CURRENCY { get; set; }
        [System.Xml.Serialization.XmlElement("RUNNING_SUB_TOTAL", Order = 8)]
        public string RUNNING_SUB_TOTAL { get; set; }
        [System.Xml.Serialization.XmlElement("RUNNING_TRANS_AMOUNT", Order = 9)]
        public string RUNNING_TRANS_AMOUNT { get; set; }
        [System.Xml.Serialization.XmlElement("RUNNING_TAX_AMOUNT", Order = 10)]
        public string RUNNING_TAX_AMOUNT { get; set; }
        /// <summary>
        /// Pre-created so that an empty LINE_ITEMS element is still written when no items are
        /// added.
        /// </summary>
        [System.Xml.Serialization.XmlElement("LINE_ITEMS", Order = 11)]
        public LINE_ITEMS LINE_ITEMS_Lists = new LINE_ITEMS();

        public REPLACE_ITEMS()
        {
            FUNCTION_GROUP = "SESSION";
            COMMAND = "REPLACE_ITEMS";
        }
    }
}
