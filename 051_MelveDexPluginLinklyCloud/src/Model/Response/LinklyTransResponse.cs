/*
 * Plain data classes that a transaction reply is read into. LinklyTransResponse wraps a session id
 * and a reply type around one TransChildResponse. TransChildResponse holds the card, amount,
 * result, terminal and receipt values of that transaction. Neither class has logic or attributes;
 * property names and types alone decide what each field can hold.
 */
namespace MelveDex.Plugin.Linkly.Cloud.Model.Response
{
    /// <summary>
    /// Model for Linkly Response taken from https://linkly.com.au/apidoc/REST/index.html#trans-response
    /// </summary>
    public class LinklyTransResponse
    {
        public string SessionId { get; set; }
        public string ResponseType { get; set; }
        /// <summary>
        /// Holds every per-transaction value; SessionId and ResponseType only describe the reply
        /// around it.
        /// </summary>
        public TransChildResponse Response { get; set; }
    }

    /// <summary>
    /// Model for Linkly Response taken from https://linkly.com.au/apidoc/REST/index.html#trans-child-response
    /// </summary>
    public class TransChildResponse
    {
        public string TxnType { get; set; }
        public string Merchant { get; set; }
        public string CardType { get; set; }
        public string CardName { get; set; }
        public string RRN { get; set; }
        public string DateSettlement { get; set; }
        /// <summary>
        /// AmtCash, AmtPurchase and AmtTip are int, so they hold no fraction: a decimal amount such
        /// as 12.34 only fits after scaling.
        /// </summary>
        public int AmtCash { get; set; }
        public int AmtPurchase { get; set; }
        public int AmtTip { get; set; }
        /// <summary>
        /// AuthCode is text, so leading zeros and letters in the code are kept as sent.
        /// </summary>
        public string AuthCode { get; set; }
        public string TxnRef { get; set; }
        public string Pan { get; set; }
        public string DateExpiry { get; set; }
        public string Track2 { get; set; }
        public string AccountType { get; set; }
        public TransChildRespTxnFlags TxnFlags { get; set; }
        public bool BalanceReceived { get; set; }
        public int AvailableBalance { get; set; }
        public int ClearedFundsBalance { get; set; }
        public bool Success { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseText { get; set; }
        public string Date { get; set; }
        public string Catid { get; set; }
        public string Caid { get; set; }
        /// <summary>
        /// Stan is an int here but a string in LinklyAdditionalIds, so moving it between the two
        /// models needs a number-to-text conversion.
        /// </summary>
        public int Stan { get; set; }
        public PurchaseAnalysisData PurchaseAnalysisData { get; set; }
        public Receipts[] Receipts { get; set; }
    }
}
