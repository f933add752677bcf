/*
 * Model for the DEVICE/SIGNATURE request, with DISPLAY_TEXT, a numeric timeout and TRANS_ID.
 */
using MX.Models.CommandsStruct;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class SIGNATURE : Transaction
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
            // The setter converts through int.TryParse into SetTerminalTimeOut, so "120" sets 120
            // and non-numeric text sets 0; the getter reports TerminalTimeOut.
            set
            {
                int outTimeout = DefaultTimeout;
                int.TryParse(value, out outTimeout);
                SetTerminalTimeOut(outTimeout);
            }
        }
        [System.Xml.Serialization.XmlElement("TRANS_ID", Order = 9)]
        public string TRANS_ID{ get; set; }

        public SIGNATURE()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "SIGNATURE";
        }
    }
}
