/*
 * Model for the GENERAL/CANCEL request, which MxCommands.SendCommand may send without the shared
 * lock while another send runs.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct.GeneralCommands
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class CANCEL : Transaction
    {


        public CANCEL()
        {
            FUNCTION_GROUP = "GENERAL";
            COMMAND = "CANCEL";
        }
    }
}
