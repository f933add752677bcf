/*
 * Model for the DEVICE/CUSTOMER_ID request, with DISPLAY_TEXT placed before TIMEOUT in element
 * order.
 */
using MX.Models.CommandsStruct;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class CUSTOMER_ID : Transaction
    {
        [System.Xml.Serialization.XmlElement("DISPLAY_TEXT", Order = 7)]
        public string DISPLAY_TEXT{ get; set; }
        [System.Xml.Serialization.XmlElement("TIMEOUT", Order = 8)]
        public string TIMEOUT
        {
            get
            {
                return TerminalTimeOut.ToString();
            }
            // Parsed with int.TryParse into SetTerminalTimeOut; text like "60" becomes 60, and
            // unparseable text becomes 0.
            set
            {
                int outTimeout = DefaultTimeout;
                int.TryParse(value, out outTimeout);
                SetTerminalTimeOut(outTimeout);
            }
        }
        public CUSTOMER_ID()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "CUSTOMER_ID";
        }
    }
}
