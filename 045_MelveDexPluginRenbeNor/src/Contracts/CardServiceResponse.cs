// The terminal's answer to a card service request on the main channel, written from
// ResponseHandler's use; the verification state and the receipts are not on the wire: the Dal
// fills them from the device requests the terminal sent on the message channel.
using System.Xml.Serialization;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.RenbeNor.Contracts
{
    /// <summary>
    /// XmlSerializer reads a document only if its root element has exactly this name and namespace;
    /// any other root makes FromXml throw.
    /// </summary>
    [XmlRoot(ElementName = "CardServiceResponse", Namespace = "http://www.nrf-arts.org/IXRetail/namespace", DataType = "http://www.w3.org/2001/XMLSchema")]
    public class CardServiceResponse : DataContract
    {
        /// <summary>
        /// All wire values stay strings here. Nothing in this class parses OverallResult or the
        /// amounts.
        /// </summary>
        [XmlAttribute("OverallResult")]
        public string OverallResult { get; set; }

        [XmlAttribute("WorkstationID")]
        public string WorkstationId { get; set; }

        [XmlElement("Tender")]
        public TenderContract Tender { get; set; }

        [XmlElement("OriginalHeader")]
        public OriginalHeaderContract OriginalHeader { get; set; }

        /// <summary>
        /// XmlIgnore members are skipped in both directions, so after FromXml they stay false or
        /// null until code sets them.
        /// </summary>
        [XmlIgnore]
        public bool IsVoidRequest { get; set; }

        [XmlIgnore]
        public bool IsVerificationRequired { get; set; }

        [XmlIgnore]
        public string VerificationText { get; set; }

        /// <summary>
        /// The Dal fills the receipts after parsing, using an empty Receipt when the terminal sent
        /// none.
        /// </summary>
        [XmlIgnore]
        public Receipt MerchantReceipt { get; set; }

        [XmlIgnore]
        public Receipt CustomerReceipt { get; set; }

        public class TenderContract
        {
            [XmlElement("TotalAmount")]
            public TotalAmountContract TotalAmount { get; set; }

            [XmlElement("Authorisation")]
            public AuthorisationContract Authorisation { get; set; }
        }

        /// <summary>
        /// This type is separate from the request's TotalAmountContract and adds GratuityAmount.
        /// </summary>
        public class TotalAmountContract
        {
            [XmlAttribute("Currency")]
            public string Currency { get; set; }

            [XmlAttribute("CashBackAmount")]
            public string CashbackAmount { get; set; }

            [XmlAttribute("GratuityAmount")]
            public string GratuityAmount { get; set; }

            /// <summary>
            /// XmlText takes the element's own text, the amount, while Currency and the other
            /// amounts come from attributes.
            /// </summary>
            [XmlText]
            public string Value { get; set; }
        }

        public class AuthorisationContract
        {
            [XmlAttribute("ActionCode")]
            public string ActionCode { get; set; }

            /// <summary>
            /// The wire attribute is ApprovalCode, and in code it is read as AuthorizationCode.
            /// </summary>
            [XmlAttribute("ApprovalCode")]
            public string AuthorizationCode { get; set; }

            [XmlAttribute("PANprint")]
            public string PanPrint { get; set; }

            [XmlAttribute("ExpiryDate")]
            public string ExpiryDate { get; set; }

            /// <summary>
            /// The CardCircuit attribute is mapped to CardReportingName.
            /// </summary>
            [XmlAttribute("CardCircuit")]
            public string CardReportingName { get; set; }

            [XmlAttribute("TimeStamp")]
            public string TimeStamp { get; set; }

            [XmlAttribute("VerificationMethod")]
            public string VerificationMethod { get; set; }
        }

        /// <summary>The header of the request a repeated last message answered.</summary>
        public class OriginalHeaderContract
        {
            /// <summary>
            /// These attributes let a repeated last message be matched to the request id and type
            /// it answered.
            /// </summary>
            [XmlAttribute("RequestID")]
            public string RequestId { get; set; }

            [XmlAttribute("RequestType")]
            public string RequestType { get; set; }
        }
    }
}
