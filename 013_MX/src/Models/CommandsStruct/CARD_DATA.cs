/*
 * Model for the DEVICE/CARD_DATA request; TIMEOUT is not stored as text but routed through the
 * numeric terminal timeout, and MANUAL and DISPLAY_TEXT are sent as given.
 */
using MX.Models.CommandsStruct;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    //CARD_DATA
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class CARD_DATA : Transaction
    {
        [System.Xml.Serialization.XmlElement("TIMEOUT", Order = 7)]
        public string TIMEOUT
        {
            // The serialized value is read back from TerminalTimeOut, so the XML shows what
            // SetTerminalTimeOut left there rather than the string that was assigned.
            get
            {
                return TerminalTimeOut.ToString();
            }
            set
            {
                int outTimeout = DefaultTimeout;
                int.TryParse(value, out outTimeout);
                SetTerminalTimeOut(outTimeout);
            }
        }
        [System.Xml.Serialization.XmlElement("MANUAL", Order = 8)]
        public string MANUAL{ get; set; }
        [System.Xml.Serialization.XmlElement("DISPLAY_TEXT", Order = 9)]
        public string DISPLAY_TEXT{ get; set; }

        public CARD_DATA()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "CARD_DATA";
        }
    }
}
