/*
 * Asynchronously processes a request before posting, handing back a request through the same
 * interface.
 */
using MelveDex.Plugin.PrisaRex.Requests;
using System.Threading.Tasks;

namespace MelveDex.Plugin.PrisaRex.Services
{
    internal interface IEncryptionService
    {
            Task<IPrisaRexBaseRequest> PreRequestScriptAsync(IPrisaRexBaseRequest requestBody);
    }
}
