using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Printing feature on any kind of terminals.
    /// </summary>
    public interface IBarcodePrintingFromString
    {
        /// <summary>
        /// Returns true or false to report whether printing succeeded.
        /// </summary>
        Task<bool> PrintAsync(BarcodePrintingRequest barcodePrintingRequest);
    }
}
