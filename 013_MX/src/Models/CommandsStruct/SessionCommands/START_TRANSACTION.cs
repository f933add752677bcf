/*
 * Model for the SESSION request whose COMMAND is "START_TRAN", carrying invoice, cashier, shift,
 * business date, POS address and SHOW_SCREEN as strings.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct.SessionCommands
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class START_TRANSACTION : Transaction
    {
        [System.Xml.Serialization.XmlElement("INVOICE", Order = 7)]
        public string INVOICE { get; set; }
        [System.Xml.Serialization.XmlElement("CASHIER_ID", Order = 8)]
        public string CASHIER_ID { get; set; }
        [System.Xml.Serialization.XmlElement("SHIFT_ID", Order = 9)]
        public string SHIFT_ID { get; set; }
        /// <summary>
        /// BUSINESSDATE and POS_PORT are plain strings, so the caller chooses their format; no
        /// parsing happens here.
        /// </summary>
        [System.Xml.Serialization.XmlElement("BUSINESSDATE",  Order = 10)]
        public string BUSINESSDATE { get; set; }
        [System.Xml.Serialization.XmlElement("POS_IP", Order = 11)]
        public string POS_IP { get; set; }
        [System.Xml.Serialization.XmlElement("POS_PORT", Order = 12)]
        public string POS_PORT { get; set; }
        [System.Xml.Serialization.XmlElement("SHOW_SCREEN", Order = 13)]
        public string SHOW_SCREEN{ get; set; }

        public START_TRANSACTION()
        {
            FUNCTION_GROUP = "SESSION";
            COMMAND = "START_TRAN";
        }
    }
}
