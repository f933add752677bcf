/*
 * Maps the SEARCH_FIELDS element of a UGPRESPONSE: the start and end datetimes and the processor
 * transaction id, all kept as unparsed strings.
 */
using System;
using System.Xml.Serialization;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    [Serializable]
    [XmlRoot(ElementName = "SEARCH_FIELDS")]
    public class SEARCHFIELDS
    {

        [XmlElement(ElementName = "START_DATETIME")]
        public string STARTDATETIME { get; set; }

        [XmlElement(ElementName = "END_DATETIME")]
        public string ENDDATETIME { get; set; }

        [XmlElement(ElementName = "PROCESSOR_TRANS_ID")]
        public string PROCESSORTRANSID { get; set; }

    }
}
