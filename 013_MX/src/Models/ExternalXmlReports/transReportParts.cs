// The xsd classes transReport names for its currency summary and its solek lists, which no folder
// holds: nothing reads their fields, so they hold none.
namespace MX.Models.ExternalXmlReports
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class transReportCurrency
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class transReportSolek
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class transReportReportHeaderSolek
    {
    }
}
