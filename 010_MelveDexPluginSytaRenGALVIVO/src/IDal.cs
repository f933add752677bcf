/*
 * Untyped transport contract between the handlers and the terminal; EFTService calls only
 * SendAndReceiveAsync.
 */
using System.Threading.Tasks;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal interface IDal
    {
        Task SendAsync(object requestObject);
        Task<object> ReceiveAsync();
        Task<object> SendAndReceiveAsync(object requestObject);
    }
}
