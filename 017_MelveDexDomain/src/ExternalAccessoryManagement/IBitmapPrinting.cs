using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Printing feature on any kind of terminals.
    /// </summary>
    public interface IBitmapPrinting : IPrinterService
    {
        /// <summary>
        /// The bitmap argument is untyped; bitmapType states which platform image object it holds.
        /// </summary>
        Task<bool> PrintAsync(object bitmap, BitmapType bitmapType);
    }
}
