/*
 * Model for the GENERAL/SET_TERMINAL_LOCALE request, carrying one LANGUAGE element whose text is
 * sent exactly as the caller assigns it.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct.GeneralCommands
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class SET_TERMINAL_LOCALE : Transaction
    {
        [System.Xml.Serialization.XmlElement("LANGUAGE", Order = 1)]
        public string LANGUAGE;

        public SET_TERMINAL_LOCALE()
        {
            FUNCTION_GROUP = "GENERAL";
            COMMAND = "SET_TERMINAL_LOCALE";
        }
    }
}
