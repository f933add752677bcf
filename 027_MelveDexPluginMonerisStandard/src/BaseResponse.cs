/*
 * Response shapes in which each wrapper class holds a single Receipt object. The shared receipt
 * base carries the status fields, all as plain strings, so callers check them by comparing text
 * rather than typed flags.
 */
namespace MelveDex.Plugin.Moneris.Standard
{
    /// <summary>
    /// Completed, Error and InitRequired are strings, not booleans; any field never set stays null.
    /// </summary>
    public class MonerisBaseResponseReceipt
    {
        public string Completed { get; set; }
        public string Message { get; set; }
        public string TransType { get; set; }
        public string Error { get; set; }
        public string ErrorCode { get; set; }
        public string InitRequired { get; set; }
        public string CloudTicket { get; set; }
        public string TxnName { get; set; }
    }

    public class MonerisTransResponse
    {
        public MonerisTransBaseResponseReceipt Receipt { get; set; }
    }

    #region Cash back

    public class CashbackResponse
    {
        public CashbackResponseReceipt Receipt { get; set; }
    }

    #endregion

    #region Batch

    public class BatchResponse
    {
        public BatchResponseReceipt Receipt { get; set; }
    }

    #endregion

    #region Surcharge

    public class SurchargeResponse
    {
        public SurchargeResponseReceipt Receipt { get; set; }
    }

    #endregion

    #region GetReceipt        

    public class GetReceiptResponse
    {
        public GetReceiptResponseReceipt Receipt { get; set; }
    }

    public class GetReceiptResponseReceipt : MonerisBaseResponseReceipt
    {
        /// <summary>
        /// Holds the receipt text itself, alongside the status fields inherited from the base
        /// receipt.
        /// </summary>
        public string Receipt { get; set; }
    }

    #endregion

}
