/*
 * Holds a transaction's flags as strings. ResponseConstructor reads CardEntry for the verification
 * method, and Currency with CurrencyCode for the currency. The remaining flags are carried as
 * received.
 */
namespace MelveDex.Plugin.Linkly.Cloud.Model.Response
{
    public class TransChildRespTxnFlags
    {
        public string Offline { get; set; }
        public string ReceiptPrinted { get; set; }
        public string CardEntry { get; set; }
        public string CommsMethod { get; set; }
        public string Currency { get; set; }
        public string CurrencyCode { get; set; }
        public string PayPass { get; set; }
        public string UndefinedFlag6 { get; set; }
        public string UndefinedFlag7 { get; set; }        
    }
}
