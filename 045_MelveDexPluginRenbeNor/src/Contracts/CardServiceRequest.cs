// The card service request the POS sends the terminal on the main channel (IFSF/ARTS style
// XML), written from RequestHandler's use: a payment, a refund or a repeat of the last message.
using System.Xml.Serialization;

namespace MelveDex.Plugin.RenbeNor.Contracts
{
    [XmlRoot(ElementName = "CardServiceRequest", Namespace = "http://www.nrf-arts.org/IXRetail/namespace", DataType = "http://www.w3.org/2001/XMLSchema")]
    public class CardServiceRequest : DataContract
    {
        [XmlAttribute("ApplicationSender")]
        public string ApplicationSender { get; set; }

        [XmlAttribute("WorkstationID")]
        public string WorkstationId { get; set; }

        [XmlElement("POSdata")]
        public PosDataContract PosData { get; set; }

        [XmlElement("TotalAmount")]
        public TotalAmountContract TotalAmount { get; set; }

        [XmlElement("OriginalTransaction")]
        public OriginalTransactionContract OriginalTransaction { get; set; }

        public class TotalAmountContract
        {
            [XmlAttribute("Currency")]
            public string Currency { get; set; }

            [XmlAttribute("CashBackAmount")]
            public string CashbackAmount { get; set; }

            [XmlText]
            public string Value { get; set; }
        }

        /// <summary>The transaction a void refers to.</summary>
        public class OriginalTransactionContract
        {
            [XmlAttribute("RequestID")]
            public string RequestId { get; set; }

            [XmlAttribute("TimeStamp")]
            public string TimeStamp { get; set; }
        }
    }
}
