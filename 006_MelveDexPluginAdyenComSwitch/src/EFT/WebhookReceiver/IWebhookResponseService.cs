/*
 * Declares helpers for webhook JSON. They parse a string into a JSON object, test whether it is a
 * terminal request or a notification request, and convert it to either. They also read the display
 * message, the event code and whether a display request is meant for the terminal.
 */
using Adyen.Model.Notification;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using Newtonsoft.Json.Linq;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver
{
    internal interface IWebhookResponseService
    {
        string GetDisplayMessage(SaleToPOIRequest saleToPOIRequest);
        string GetEventCode(DisplayRequest displayRequest);
        bool IsDisplayRequestForTerminal(SaleToPOIRequest saleToPOIRequest);
        SaleToPOIRequest JObjectToSaleToPOIRequest(JObject jsonRequest);
        NotificationRequest JObjectToNotificationRequest(JObject jsonRequest);
        bool IsSaleToPOIRequest(JObject jsonRequest);
        bool IsNotificationRequest(JObject jsonRequest);
        JObject JsonToJObject(string jsonRequest);
    }
}
