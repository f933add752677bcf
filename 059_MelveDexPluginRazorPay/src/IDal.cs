/*
 * Sends a request string with its request type and returns the reply text asynchronously.
 */
using System.Threading.Tasks;

namespace MelveDex.Plugin.RazorPay
{
    internal interface IDal
    {
        Task<string> SendAsync(string request, string requestType);
    }
}
