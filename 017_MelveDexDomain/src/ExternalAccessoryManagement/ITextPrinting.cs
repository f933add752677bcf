using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Printing feature on any kind of terminals.
    /// </summary>
    public interface ITextPrinting : IPrinterService
    {
        /// <summary>
        /// Returns whether the text was printed.
        /// </summary>
        Task<bool> PrintAsync(string text);
    }
}
