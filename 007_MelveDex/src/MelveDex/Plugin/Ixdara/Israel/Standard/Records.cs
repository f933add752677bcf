/*
 * Wrapper that maps the RECORDS element onto a single nested RECORD; UGPRESPONSE exposes it
 * through its RECORDS property.
 */
using System;
using System.Xml.Serialization;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    [Serializable]
    [XmlRoot(ElementName = "RECORDS")]
    public class RECORDS
    {

        [XmlElement(ElementName = "RECORD")]
        public RECORD RECORD { get; set; }
    }
}
