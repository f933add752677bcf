// A device request the terminal sends the POS on the message channel (IFSF/ARTS style XML),
// written from ResponseHandler's use: text for the cashier display, a receipt to print, or an
// input the cashier must give.
using System.Xml.Serialization;

namespace MelveDex.Plugin.RenbeNor.Contracts
{
    [XmlRoot(ElementName = "DeviceRequest", Namespace = "http://www.nrf-arts.org/IXRetail/namespace", DataType = "http://www.w3.org/2001/XMLSchema")]
    public class DeviceRequest : DataContract
    {
        [XmlAttribute("ApplicationSender")]
        public string ApplicationSender { get; set; }

        [XmlAttribute("WorkstationID")]
        public string WorkstationId { get; set; }

        [XmlElement("Output")]
        public OutputContract Output { get; set; }

        [XmlElement("Input")]
        public InputContract Input { get; set; }

        [XmlElement("MetaData")]
        public MetaDataContract MetaData { get; set; }

        public class OutputContract
        {
            [XmlAttribute("OutDeviceTarget")]
            public string OutDeviceTarget { get; set; }

            [XmlElement("TextLine")]
            public string[] TextLine { get; set; }
        }

        public class InputContract
        {
            [XmlAttribute("InDeviceTarget")]
            public string InDeviceTarget { get; set; }

            [XmlElement("Command")]
            public string Command { get; set; }
        }

        /// <summary>What a printed text is, e.g. MERCHANT_RECEIPT or CUSTOMER_RECEIPT.</summary>
        public class MetaDataContract
        {
            [XmlAttribute("MetaDataType")]
            public string MetaDataType { get; set; }
        }
    }
}
