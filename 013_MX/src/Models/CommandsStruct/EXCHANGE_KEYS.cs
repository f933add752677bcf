/*
 * Builds the EXCHANGE_KEYS request, a TRANSACTION element preset to ADMIN, which IsNeedMAC exempts
 * from a MAC.
 */
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [XmlRoot("TRANSACTION")]
    public class EXCHANGE_KEYS : Transaction
    {
        public EXCHANGE_KEYS()
        {
            this.FUNCTION_GROUP = "ADMIN";
            this.COMMAND = "EXCHANGE_KEYS";
        }
    }
}
