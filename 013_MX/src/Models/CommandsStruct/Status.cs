/*
 * Model for the ADMIN/STATUS request, built by the STATUS command in Admin; it has no extra
 * elements.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class STATUS : Transaction
    {
        public STATUS()
        {
            FUNCTION_GROUP = "ADMIN";
            COMMAND = "STATUS";
        }
    }
}
