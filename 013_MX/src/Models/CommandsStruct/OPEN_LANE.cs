/*
 * Builds the OPEN_LANE request: a TRANSACTION element preset to the ADMIN function group, nothing
 * else.
 */
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [XmlRoot("TRANSACTION")]
    public class OPEN_LANE : Transaction
    {
        public OPEN_LANE()
        {
            this.FUNCTION_GROUP = "ADMIN";
            this.COMMAND = "OPEN_LANE";
        }
    }
}
