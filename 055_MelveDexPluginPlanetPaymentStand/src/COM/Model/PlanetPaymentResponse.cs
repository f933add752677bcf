using System.Xml.Serialization;

namespace MelveDex.Plugin.PlanetPayment.Standard.COM.Model
{
    /// <summary>
    /// The terminal's answer to one request: an XML document with root Response (DAL reads up to
    /// its closing tag). A field the terminal leaves out stays null.
    /// </summary>
    [XmlRoot("Response")]
    public class PlanetPaymentResponse
    {
        /// <summary>The MainType of the request answered.</summary>
        public string MainType { get; set; }

        /// <summary>The settlement or authorization type of the transaction (for EftData: of the transaction found).</summary>
        public string TransType { get; set; }

        /// <summary>0 approved / accepted, 1 declined, 2 cancelled, anything else an error.</summary>
        public string ResultCode { get; set; }

        public string ResultText { get; set; }

        public string BankResponseCode { get; set; }

        public string BankAuthCode { get; set; }

        /// <summary>The terminal's reference of the transaction.</summary>
        public string TransRefNum { get; set; }

        public string SequenceNumber { get; set; }

        public string Amount { get; set; }

        public string CardNumber { get; set; }

        public string CardExpiryDate { get; set; }

        public string CardType { get; set; }

        /// <summary>C chip, T contactless, S swipe, K keyed.</summary>
        public string EntryMode { get; set; }

        /// <summary>P PIN, S signature, N none.</summary>
        public string Cvm { get; set; }

        public string Token { get; set; }

        public string SCATransRef { get; set; }

        public string TimeStamp { get; set; }

        /// <summary>For CheckStatus: Idle or Busy.</summary>
        public string TerminalStatus { get; set; }

        /// <summary>Customer receipt or report text, lines separated by newlines.</summary>
        public string Receipt { get; set; }

        public string MerchantReceipt { get; set; }
    }
}
