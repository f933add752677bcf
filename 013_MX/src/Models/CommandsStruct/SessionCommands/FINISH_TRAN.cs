/*
 * Model for the SESSION/FINISH_TRAN request, whose only extra element is SHOW_SCREEN, sent as the
 * caller sets it.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct.SessionCommands
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class FINISH_TRAN : Transaction
    {
        [System.Xml.Serialization.XmlElement("SHOW_SCREEN", Order = 7)]
        public string SHOW_SCREEN { get; set; }

        public FINISH_TRAN()
        {
            FUNCTION_GROUP = "SESSION";
            COMMAND = "FINISH_TRAN";
        }
    }
}
