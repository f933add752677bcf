namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module.
    /// Version 2.32.0 and PED.
    /// </summary>
    public interface IReprint { }

    /// <summary>
    /// Module
    /// </summary>
    public interface IReprintLast : IReprint, IPrinterService
    {
        /// <summary>
        /// FINANCIAL,MERCHANT,CUSTOMER what type of receipt is going to be printed came from AASetting - ReprintType value.
        /// </summary>
        System.Threading.Tasks.Task PrintAsync();
    }

    /// <summary>
    /// Module.
    /// Must know which receipt to reprint and pass for print.
    /// </summary>
    public interface IReprintReceipt : IReprint, IPrinterService
    {
        /// <summary>
        /// Reprints the receipt of the transaction identified by the given ids.
        /// </summary>
        System.Threading.Tasks.Task PrintAsync(EFT.TransactionIdentification ids);
    }

    /// <summary>
    /// Module.
    /// Choose receipt type which is going to be reprinted/printed.
    /// </summary>
    public interface IReprintReceiptType : IReprint, IPrinterService
    {
        /// <summary>
        /// Returns an untyped object whose content is defined by the implementation.
        /// </summary>
        System.Threading.Tasks.Task<object> PrintAsync(EFT.ReceiptType receiptType);
    }
}
