/*
 * Model for the SESSION request whose COMMAND is "BASKET_SUMMERY", carrying item count, totals,
 * discount, amount paid, balance and currency as strings, in that element order.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct.SessionCommands
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class BASKET_SUMMERY : Transaction
    {
        /// <summary>
        /// No value is derived from another here; the caller supplies each count and amount already
        /// formatted, and BALANCE is sent as given.
        /// </summary>
        [System.Xml.Serialization.XmlElement("ITEMS_COUNT", Order = 7)]
        public string ITEMS_COUNT { get; set; }
        [System.Xml.Serialization.XmlElement("TOTAL_AMOUNT", Order = 8)]
        public string TOTAL_AMOUNT { get; set; }
        [System.Xml.Serialization.XmlElement("TOTAL_DISCOUNT", Order = 9)]
        public string TOTAL_DISCOUNT { get; set; }
        [System.Xml.Serialization.XmlElement("AMOUNT_PAID", Order = 10)]
        public string AMOUNT_PAID { get; set; }
        [System.Xml.Serialization.XmlElement("BALANCE", Order = 11)]
        public string BALANCE { get; set; }
        [System.Xml.Serialization.XmlElement("CURRENCY", Order = 12)]
        public string CURRENCY { get; set; }

        public BASKET_SUMMERY()
        {
            FUNCTION_GROUP = "SESSION";
            COMMAND = "BASKET_SUMMERY";
        }
    }
}
