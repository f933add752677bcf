/*
 * Printer service that prints a buffer of EFT ReceiptLine entries and reports success as a
 * boolean.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain.EFT;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public interface IReceiptPrinting : IPrinterService
    {
        Task<bool> PrintAsync(List<ReceiptLine> printBuffer);
    }
}
