/*
 * Deserializes a Report root element, keeping its ReportData child as one string.
 */
using System.Xml.Serialization;

namespace MelveDex.Plugin.Ixdara.UK.Standard.Communication
{
    [XmlRoot(ElementName = "Report")]
    public class UKReportData
    {
        [XmlElement(ElementName = "ReportData")]
        public string ReportData { get; set; }
    }
}
