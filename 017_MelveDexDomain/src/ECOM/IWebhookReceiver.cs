/*
 * Single asynchronous callback that receives a CheckoutResponse.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.ECOM
{
    public interface IWebhookReceiver
    {
        Task ResponseRecievedAsync(CheckoutResponse response);
    }
}
