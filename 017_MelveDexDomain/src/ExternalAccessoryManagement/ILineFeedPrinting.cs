using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Only available on Ixdara.
    /// </summary>
    public interface ILineFeedPrinting : IPrinterService
    {
        /// <summary>
        /// activate defaults to true.
        /// </summary>
        void FinishOnLineFeed(bool activate = true);

        Task<bool> LineFeed();
    }
}
