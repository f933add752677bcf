/*
 * Builds the registration request, an ADMIN TRANSACTION whose COMMAND is REGISTER rather than the
 * class name, so IsNeedMAC exempts it. Its five location and terminal elements are written after
 * the inherited base elements.
 */
using MX.Commands;
using System.Xml.Serialization;
namespace MX.Models.CommandsStruct
{
    [XmlRoot("TRANSACTION")]
    public class REGISTER_POS : Transaction
    {
        [XmlElement(ElementName = "CHAIN", Order = 5)]
        public string CHAIN { get; set; }
        [XmlElement(ElementName = "STORE", Order = 6)]
        public string STORE { get; set; }
        [XmlElement(ElementName = "LANE", Order = 7)]
        public string LANE { get; set; }
        [XmlElement(ElementName = "POS_TYPE", Order = 8)]
        public string POS_TYPE { get; set; }
        [XmlElement(ElementName = "TID", Order = 9)]
        public string TID { get; set; }

        public REGISTER_POS()
        {
            this.FUNCTION_GROUP = "ADMIN";
            this.COMMAND = "REGISTER";
        }
    }
}
