/*
 * Contract for awaiting a task that fails if a millisecond delay elapses first.
 */
namespace MelveDex.Core.Service
{
    using System.Threading.Tasks;

    public interface ITimeoutService
    {
        Task<T> ExecuteWithTimeoutAsync<T>(Task<T> task, int millisecondsDelay, Logger logger);
    }
}
