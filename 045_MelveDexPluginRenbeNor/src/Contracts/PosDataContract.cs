// The POSdata block of a card service or service request: when the POS sent it.
using System.Xml.Serialization;

namespace MelveDex.Plugin.RenbeNor.Contracts
{
    public class PosDataContract
    {
        [XmlElement("POSTimeStamp")]
        public string PosTimeStamp { get; set; }
    }
}
