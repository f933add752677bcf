/*
 * XML root for a ServiceRequest message, carrying the workstation ID as an attribute and the
 * POSdata block as a child element.
 */
using System.Xml.Serialization;

namespace MelveDex.Plugin.RenbeNor.Contracts
{
    [XmlRoot(ElementName = "ServiceRequest", Namespace = "http://www.nrf-arts.org/IXRetail/namespace", DataType = "http://www.w3.org/2001/XMLSchema")]
    public class ServiceRequest : DataContract
    {
        [XmlAttribute("WorkstationID")]
        public string WorkstationId { get; set; }

        [XmlElement("POSdata")]
        public PosDataContract PosData { get; set; }
    }
}
