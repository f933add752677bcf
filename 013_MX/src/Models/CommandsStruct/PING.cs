/*
 * Builds the PING request, an ADMIN TRANSACTION that IsNeedMAC exempts from a MAC.
 */
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [XmlRoot("TRANSACTION")]
    public class PING : Transaction
    {
        public PING()
        {
            this.FUNCTION_GROUP = "ADMIN";
            this.COMMAND = "PING";
        }
    }
}
