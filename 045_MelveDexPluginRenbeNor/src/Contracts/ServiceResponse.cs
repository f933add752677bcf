/*
 * Deserializes a ServiceResponse message into the overall result, the workstation ID (exposed as
 * PosId) and an optional reconciliation that holds one TotalAmount entry per repeated element.
 */
using System.Xml.Serialization;

namespace MelveDex.Plugin.RenbeNor.Contracts
{
    [XmlRoot(ElementName = "ServiceResponse", Namespace = "http://www.nrf-arts.org/IXRetail/namespace", DataType = "http://www.w3.org/2001/XMLSchema")]
    public class ServiceResponse : DataContract
    {
        [XmlAttribute("OverallResult")]
        public string OverallResult { get; set; }

        /// <summary>
        /// The property is named PosId, but the XML attribute is WorkstationID, matching the name
        /// used in ServiceRequest.
        /// </summary>
        [XmlAttribute("WorkstationID")]
        public string PosId { get; set; }

        [XmlElement("Reconciliation")]
        public ReconciliationContract Reconciliation { get; set; }

        #region Contract Classes
        public class ReconciliationContract
        {
            [XmlElement("TotalAmount")]
            public ReconciliationTotalAmountContract[] TotalAmount { get; set; }
        }

        public class ReconciliationTotalAmountContract
        {
            [XmlAttribute("NumberPayments")]
            public string NumberOfPayments { get; set; }

            [XmlAttribute("PaymentType")]
            public string PaymentType { get; set; }

            [XmlAttribute("Currency")]
            public string Currency { get; set; }

            /// <summary>
            /// The amount is the element's text content and stays a string, as do the count and
            /// currency, so callers must parse them.
            /// </summary>
            [XmlText]
            public string Value { get; set; }
        }
        #endregion
    }
}
