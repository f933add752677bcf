/*
 * Maps a DeviceResponse XML message to objects through XmlSerializer. The overall result and
 * sender are attributes on the root, and the optional Output and Input child elements carry
 * per-device results, with Input holding entered text under InputValue/InString.
 */
using System.Xml.Serialization;

namespace MelveDex.Plugin.RenbeNor.Contracts
{
    [XmlRoot(ElementName = "DeviceResponse", Namespace = "http://www.nrf-arts.org/IXRetail/namespace", DataType = "http://www.w3.org/2001/XMLSchema")]
    public class DeviceResponse : DataContract
    {
        [XmlAttribute("OverallResult")]
        public string OverallResult { get; set; }
        [XmlAttribute("ApplicationSender")]
        public string ApplicationSender { get; set; }

        /// <summary>
        /// Null when the element is absent, and by default the serializer writes nothing for a null
        /// element.
        /// </summary>
        [XmlElement("Output")]
        public OutputElementContract Output { get; set; }
        [XmlElement("Input")]
        public InputElementContract Input { get; set; }

        public class OutputElementContract
        {
            [XmlAttribute("OutDeviceTarget")]
            public string OutDeviceTarget { get; set; }
            [XmlAttribute("OutResult")]
            public string OutResult { get; set; }
        }

        public class InputElementContract
        {
            [XmlAttribute("InDeviceTarget")]
            public string InDeviceTarget { get; set; }
            [XmlAttribute("InResult")]
            public string InResult { get; set; }

            /// <summary>
            /// The property name Input differs from the element name InputValue; only the attribute
            /// decides the XML.
            /// </summary>
            [XmlElement("InputValue")]
            public InputValueContract Input { get; set; }
        }

        public class InputValueContract
        {
            [XmlElement("InString")]
            public string InputString { get; set; }
        }
    }
}
