/*
 * Request model for a DEVICE/LOYALTY command serialized under a TRANSACTION root, with a timeout
 * and optional METHOD and DISPLAY_TEXT elements.
 */
using MX.Models.CommandsStruct;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class CAPTURE_LOYALTY : Transaction
    {
        [System.Xml.Serialization.XmlElement("TIMEOUT", Order = 7)]
        public string TIMEOUT
        {
            get
            {
                return TerminalTimeOut.ToString();
            }
            // The text is parsed with int.TryParse and passed to SetTerminalTimeOut; TryParse
            // yields 0 for null or non-numeric text, so "30" gives 30 and "abc" gives 0.
            set
            {
                int outTimeout = DefaultTimeout;
                int.TryParse(value, out outTimeout);
                SetTerminalTimeOut(outTimeout);
            }
        }
        [System.Xml.Serialization.XmlElement("METHOD", Order = 8)]
        public string METHOD;
        [System.Xml.Serialization.XmlElement("DISPLAY_TEXT", Order = 9)]
        public string DISPLAY_TEXT;

        public CAPTURE_LOYALTY()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "LOYALTY";
        }
    }
}
