/*
 * Model for the DEVICE/SURVEY request, whose only extra element is TIMEOUT.
 */
using MX.Models.CommandsStruct;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class SURVEY : Transaction
    {
        [System.Xml.Serialization.XmlElement("TIMEOUT", Order = 7)]
        public string TIMEOUT
        {
            get
            {
                return TerminalTimeOut.ToString();
            }
            // The TryParse result goes to SetTerminalTimeOut, so "15" sets 15 and null or
            // non-numeric text sets 0.
            set
            {
                int outTimeout = DefaultTimeout;
                int.TryParse(value, out outTimeout);
                SetTerminalTimeOut(outTimeout);
            }
        }

        public SURVEY()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "SURVEY";
        }
    }
}
