namespace MelveDex.Plugin.MultiPay.Standard
{
    using MelveDex.Domain.EFT;

    /// <summary>
    /// Each handler expects the reply layout of its own operation. Reports return a ReportResponse,
    /// and all other operations return a TransactionResponse.
    /// </summary>
    internal interface IResponseHandler
    {
        /// <summary>
        /// Generates a Purchase response based on the cMsg data given by the payment terminal of MultiPay.
        /// </summary>
        /// <param name="cMsg">The response of the payment terminal in string format.</param>
        /// <param name="purchaseRequest">The purchase details.</param>
        /// <returns>The response status in TransactionResponse format.</returns>
        TransactionResponse ProcessPurchaseResponse(string cMsg, PurchaseRequest purchaseRequest);

        /// <summary>
        /// Generates a Refund response based on the cMsg data given by the payment terminal.
        /// </summary>
        /// <param name="cMsg">The response of the payment terminal in string format.</param>
        /// <param name="refundRequest">The refund details.</param>
        /// <returns>The response status in TransactionResponse format.</returns>
        TransactionResponse ProcessRefundResponse(string cMsg, RefundRequest refundRequest);

        /// <summary>
        /// Generates a Void response based on the cMsg data given by the payment terminal.
        /// </summary>
        /// <param name="cMsg">The response of the payment terminal in string format.</param>
        /// <param name="voidRequest">The void details.</param>
        /// <returns>The response status in TransactionResponse format.</returns>
        TransactionResponse ProcessVoidResponse(string cMsg, VoidRequest voidRequest);

        /// <summary>
        /// Generates a GetLastTrans response based on the cMsg data given by the payment terminal.
        /// </summary>
        /// <param name="cMsg">The response of the payment terminal in string format.</param>
        /// <returns>The response status in TransactionResponse format.</returns>
        TransactionResponse ProcessGetLastTransResponse(string cMsg);

        /// <summary>
        /// Generates a RePrint response based on the cMsg data given by the payment terminal.
        /// </summary>
        /// <param name="cMsg">The response of the payment terminal in string format.</param>
        /// <returns>The response status in TransactionResponse format.</returns>
        TransactionResponse ProcessRePrintResponse(string cMsg);

        /// <summary>
        /// Generates a ZReport response based on the cMsg data given by the payment terminal.
        /// </summary>
        /// <param name="cMsg">The response of the payment terminal in string format.</param>
        /// <returns>The response status in ReportResponse format.</returns>
        ReportResponse ProcessZReportAsyncResponse(string cMsg);

        /// <summary>
        /// Generates a XReport response based on the cMsg data given by the payment terminal.
        /// </summary>
        /// <param name="cMsg">The response of the payment terminal in string format.</param>
        /// <returns>The response status in ReportResponse format.</returns>
        ReportResponse ProcessXReportAsyncResponse(string cMsg);
    }
}
