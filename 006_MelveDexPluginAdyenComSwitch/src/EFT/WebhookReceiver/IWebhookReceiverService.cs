/*
 * Declares handlers for incoming webhook content: a checkout response, a terminal request in JSON
 * form and a notification request in JSON form. It also declares a progress update event.
 */
using MelveDex.Domain.ECOM;
using MelveDex.Domain.EFT;
using Newtonsoft.Json.Linq;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver
{
    internal interface IWebhookReceiverService
    {
        event EFTProgressUpdate ProgressUpdate;
        void HandleWebhookReceived(CheckoutResponse checkoutResponse);
        void HandleSaleToPOIRequest(JObject jsonRequestObject);
        void HandleNotificationRequest(JObject jsonRequestObject);
    }
}
