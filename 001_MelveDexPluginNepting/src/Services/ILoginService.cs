/*
 * Declares an async login, built and parsed by the given handlers, with a force flag.
 */
using System.Threading.Tasks;

namespace MelveDex.Plugin.Nepting.Services
{
    internal interface ILoginService
    {
        Task LoginAsync(IRequestHandler requestHandler, IResponseHandler responseHandler, bool force);
    }
}
