/*
 * Model for the SESSION/BASKET_FINALIZED request, with final and cash amounts and a timeout.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct.SessionCommands
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class BASKET_FINALIZED : Transaction
    {
        [System.Xml.Serialization.XmlElement("FINAL_AMOUNT", Order = 7)]
        public string FINAL_AMOUNT { get; set; }
        [System.Xml.Serialization.XmlElement("CASH_AMOUNT", Order = 8)]
        public string CASH_AMOUNT { get; set; }
        /// <summary>
        /// Unlike the other models, TIMEOUT keeps the caller's raw string here and serializes that,
        /// while also passing the parsed number to SetTerminalTimeOut. If it is never set, the
        /// getter returns null and XmlSerializer omits the element. For "abc", "abc" is sent while
        /// 0 reaches SetTerminalTimeOut.
        /// </summary>
        private string userTimeout;
        [System.Xml.Serialization.XmlElement("TIMEOUT", Order = 9)]
        public string TIMEOUT
        {
            get
            {
                return userTimeout;
            }
            set
            {
                int outTimeout = DefaultTimeout;
                int.TryParse(value, out outTimeout);
                SetTerminalTimeOut(outTimeout);
                userTimeout = value;
            }
        }

        public BASKET_FINALIZED()
        {
            FUNCTION_GROUP = "SESSION";
            COMMAND = "BASKET_FINALIZED";
        }
    }
}
