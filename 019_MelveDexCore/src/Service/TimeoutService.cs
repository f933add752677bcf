/*
 * Races a task against a Task.Delay of the given milliseconds. If the delay finishes first, it
 * logs and throws a ConnectionTimeout EAException, leaving the task running uncancelled. Otherwise
 * it returns the task's result or rethrows its exception.
 */
namespace MelveDex.Core.Service
{
    using System;
    using System.Threading.Tasks;
    using MelveDex.Domain.ExternalAccessoryManagement;

    public class TimeoutService : ITimeoutService
    {
        public async Task<T> ExecuteWithTimeoutAsync<T>(Task<T> task, int millisecondsDelay, Logger logger)
        {
            var timeoutTask = Task.Delay(millisecondsDelay);

            if (await Task.WhenAny(task, timeoutTask) == timeoutTask)
            {
                logger?.Log(Domain.LoggingLevel.ERROR, "Timeout on MelveDex side");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Transaction timed out while waiting");
            }
            else
            {
                return await task;
            }
        }
    }
}
