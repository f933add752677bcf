/*
 * Pushes configuration asynchronously; config is null when the caller omits it.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public interface IExternalConfiguration
    {
        Task UpdateAsync(Configuration config = null);
    }
}
