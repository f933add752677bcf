/*
 * Model for the GENERAL/REBOOT_DEVICE request; it adds no elements beyond those of Transaction.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct.GeneralCommands
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class REBOOT_DEVICE : Transaction
    {

        public REBOOT_DEVICE()
        {
            FUNCTION_GROUP = "GENERAL";
            COMMAND = "REBOOT_DEVICE";
        }
    }
}
