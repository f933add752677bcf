namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Values are positional; append new receipt types at the end to keep persisted values stable.
    /// </summary>
    [System.Serializable]
    public enum ReceiptType
    {
        /// <summary>
        /// Receipt containing transaction amount details, space for a signature, etc.
        /// </summary>
        Merchant,
        /// <summary>
        /// Receipt without space for a signature. Nothing printed below AID.
        /// </summary>
        Customer,
        /// <summary>
        /// Daily sales report, non-fiscalized.
        /// </summary>
        XReport,
        /// <summary>
        /// Active totals report, fiscalized.
        /// </summary>
        ZReport,
        /// <summary>
        /// Receipt that’s speficied in receiptText of a request.
        /// </summary>
        Additional
    }
}
