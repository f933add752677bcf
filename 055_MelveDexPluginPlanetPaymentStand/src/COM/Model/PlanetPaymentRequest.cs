using System.Xml.Serialization;

namespace MelveDex.Plugin.PlanetPayment.Standard.COM.Model
{
    /// <summary>
    /// One request to the terminal, serialized by RequestHandler as an XML document with root
    /// Request; each property is one element of the same name, and a property left null is left
    /// out of the document.
    /// </summary>
    [XmlRoot("Request")]
    public class PlanetPaymentRequest
    {
        /// <summary>CheckStatus, Cancel, ShiftCloseOpen, EftData, EftSettlementEmv or EftAuthorizationEmv.</summary>
        public string MainType { get; set; }

        /// <summary>Sale-Terminal, Refund-Terminal, Completion-Terminal or one of the -Reversal types.</summary>
        public string EftSettlementType { get; set; }

        /// <summary>PreAuth-Terminal, TopUp or PreAuth-Reversal.</summary>
        public string EftAuthorizationType { get; set; }

        public string RequesterLocationId { get; set; }

        /// <summary>The POS reference of this transaction, or the terminal's reference of the original one.</summary>
        public string RequesterTransRefNum { get; set; }

        public string SequenceNumber { get; set; }

        public string SequenceNumberToCancel { get; set; }

        /// <summary>Major units, as decimal.ToString() gives them.</summary>
        public string Amount { get; set; }

        public string EmvScenarioId { get; set; }

        public string EmvTerminalId { get; set; }

        /// <summary>yyyyMMddHHmmss.</summary>
        public string TimeStamp { get; set; }

        public string Token { get; set; }

        /// <summary>C (cardholder) or M (merchant).</summary>
        public string TransInitiator { get; set; }

        public string COFIndicator { get; set; }

        public string SCATransRef { get; set; }

        public string MITType { get; set; }

        public string POSEnvironment { get; set; }

        public string BankAuthCode { get; set; }

        public string AuthCodeInputMethod { get; set; }

        public string CardNumber { get; set; }

        public string CardExpiryDate { get; set; }
    }
}
