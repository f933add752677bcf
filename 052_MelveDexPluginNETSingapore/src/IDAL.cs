/*
 * Async transport contract: connect, close, and exchange a byte message for its reply.
 */
using System.Threading.Tasks;

namespace MelveDex.Plugin.NETSingapore
{
    interface IDAL
    {
        Task ConnectAsync();
        Task CloseAsync();
        Task<byte[]> SendAndReceivePollAsync(byte[] message);
    }
}
