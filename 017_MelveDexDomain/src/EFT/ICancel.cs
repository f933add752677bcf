using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use this class to cancel a transaction.
    /// </summary>
    public interface ICancel
    {
        /// <summary>
        /// This method should be called to cancel the transaction.
        /// </summary>
        Task CancelAsync();
    }
}
