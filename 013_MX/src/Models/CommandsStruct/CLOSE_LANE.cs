/*
 * Builds the CLOSE_LANE request: a TRANSACTION element preset to the ADMIN function group.
 */
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [XmlRoot("TRANSACTION")]
    public class CLOSE_LANE : Transaction
    {
        public CLOSE_LANE()
        {
            this.FUNCTION_GROUP = "ADMIN";
            this.COMMAND = "CLOSE_LANE";
        }
    }
}
