using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use ISession to perform a start session and end session
    /// </summary>
    public interface ISession
    {
        /// <summary>
        /// Use this method to perform a start session
        /// </summary>
        Task<SessionResponse> StartSessionAsync(string transactionId);

        /// <summary>
        /// Use this method to perform an end session
        /// </summary>
        Task<SessionResponse> FinishSessionAsync();
    }
}
