namespace MelveDex.Plugin.MultiPay.Standard
{
    using MelveDex.Domain.EFT;

    /// <summary>
    /// Builds the request object for each operation. Reprint, last-transaction and report requests
    /// take no input.
    /// </summary>
    internal interface IRequestHandler
    {
        /// <summary>
        /// Creates a Purchase MultiPay request.
        /// </summary>
        /// <param name="purchaseRequest">The purchase details requested.</param>
        /// <returns>The request in MultiPayRequest format.</returns>
        MultiPayRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest);

        /// <summary>
        /// Creates a Refund MultiPay request.
        /// </summary>
        /// <param name="refundRequest">The refund details requested.</param>
        /// <returns>The request in MultiPayRequest format.</returns>
        MultiPayRequest CreateRefundRequest(RefundRequest refundRequest);

        /// <summary>
        /// Creates a Void MultiPay request.
        /// </summary>
        /// <param name="voidRequest">The void details.</param>
        /// <returns>The request in MultiPayRequest format.</returns>
        MultiPayRequest CreateVoidRequest(VoidRequest voidRequest);

        /// <summary>
        /// Creates a RePrint MultiPay request.
        /// </summary>
        /// <returns>The request in MultiPayRequest format.</returns>
        MultiPayRequest CreateRePrintRequest();

        /// <summary>
        /// Creates a GetLastTrans MultiPay request.
        /// </summary>
        /// <returns>The request in MultiPayRequest format.</returns>
        MultiPayRequest CreateGetLastTransRequest();

        /// <summary>
        /// Creates a ZReport MultiPay request.
        /// </summary>
        /// <returns>The request in MultiPayRequest format.</returns>
        MultiPayRequest CreateZReportRequest();

        /// <summary>
        /// Creates a XReport MultiPay request.
        /// </summary>
        /// <returns>The request in MultiPayRequest format.</returns>
        MultiPayRequest CreateXReportRequest();
    }
}
