/*
 * Model for the DEVICE request whose COMMAND is "PAN", with a timeout and a REQUIRE_CVV element.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class PAN_CAPTURE : Transaction
    {
        [System.Xml.Serialization.XmlElement("TIMEOUT", Order = 7)]
        public string TIMEOUT
        {
            get
            {
                return TerminalTimeOut.ToString();
            }
            // int.TryParse feeds SetTerminalTimeOut, so "90" sets 90 and null or non-numeric text
            // sets 0.
            set
            {
                int outTimeout = DefaultTimeout;
                int.TryParse(value, out outTimeout);
                SetTerminalTimeOut(outTimeout);
            }
        }
        [System.Xml.Serialization.XmlElement("REQUIRE_CVV", Order = 8)]
        public string REQUIRE_CVV;

        public PAN_CAPTURE()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "PAN";
        }
    }
}
