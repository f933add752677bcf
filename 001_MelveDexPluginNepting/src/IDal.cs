/*
 * Declares the data-access contract: send a request object and await a parsed response, plainly or
 * as an interaction, or pass a prompt to a UI client and return its text reply.
 */
using MelveDex.Plugin.Nepting.Responses;
using MelveDex.Plugin.Nepting.Services;

namespace MelveDex.Plugin.Nepting
{
    internal interface IDal
    {
        Task<NeptingResponse> SendAndReceiveAsync(Object requestObject, IStoreService storeService);
        Task<NeptingResponse> SendAndReceiveInteractionAsync(Object requestObject, IStoreService storeService);
        Task<string> ConnectToUIClientAsync(string requestMessage, NeptingResponse responseNepting, int timeout = 0, bool isMelveDexQuestion = false);
    }
}
