/*
 * Defines untyped send, receive and combined round-trip operations; EFTService calls only
 * SendAndReceiveAsync.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using System.Threading.Tasks;

    internal interface IDal
    {
        Task SendAsync(object requestObject);

        Task<object> ReceiveAsync();

        Task<object> SendAndReceiveAsync(object requestObject);
    }
}
