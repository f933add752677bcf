/*
 * Receives webhook payloads and routes them by kind. Terminal display requests become
 * ProgressUpdate text through the response service, but only while no webhook result is being
 * awaited. A notification request completes the task in the shared ITaskService, releasing the
 * waiting refund or void, when its event code is one of three listed codes and its merchant
 * reference equals the pending transaction id. Payloads of any other kind are ignored.
 */
using Adyen.Model.Notification;
using Adyen.Model.TerminalApi;
using MelveDex.Domain;
using MelveDex.Domain.ECOM;
using Newtonsoft.Json.Linq;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver;

internal class WebhookReceiverService : IWebhookReceiverService
{
    public event MelveDex.Domain.EFT.EFTProgressUpdate ProgressUpdate;
    
    private readonly IPluginLogger _pluginLogger;
    private readonly IWebhookResponseService _webhookResponseService;
    private readonly ITaskService _taskService;


    public WebhookReceiverService(IPluginLogger pluginLogger,
        IWebhookResponseService webhookResponseService,
        ITaskService taskService)
    {
        _pluginLogger = pluginLogger;
        _webhookResponseService = webhookResponseService;
        _taskService = taskService;
    }

    public void HandleWebhookReceived(CheckoutResponse checkoutResponse)
    {
        var jsonRequest = _webhookResponseService.JsonToJObject(checkoutResponse.JsonRequest);

        if(_webhookResponseService.IsSaleToPOIRequest(jsonRequest))
        {
            HandleSaleToPOIRequest(jsonRequest);
            return;
        }

        if(_webhookResponseService.IsNotificationRequest(jsonRequest))
        {
            HandleNotificationRequest(jsonRequest);
            return;
        }
    }

    public void HandleSaleToPOIRequest(JObject jsonRequestObject)
    {
        var saleToPOIRequest = _webhookResponseService.JObjectToSaleToPOIRequest(jsonRequestObject);

        if (!_webhookResponseService.IsDisplayRequestForTerminal(saleToPOIRequest))
        {
            return;
        }

        var displayMessage = _webhookResponseService.GetDisplayMessage(saleToPOIRequest);
        
        if (string.IsNullOrEmpty(displayMessage))
        {
            return;
        }
        
        // Display events are dropped while a webhook result is awaited; during that time the
        // waiting message comes from WaitForTransactionTaskAsync instead.
        if(_taskService.IsTaskRunning())
        {
            return;
        }

        _pluginLogger.Log(LoggingLevel.TRACE, $"HandleSaleToPOIRequest(): {jsonRequestObject}");
        _pluginLogger.Log(LoggingLevel.TRACE, "Publish progress update: " + displayMessage);
        ProgressUpdate.Invoke(displayMessage);
    }

    public void HandleNotificationRequest(JObject jsonRequestObject)
    {
        var notificationRequest = _webhookResponseService.JObjectToNotificationRequest(jsonRequestObject);
        // Only the first notification item container is examined.
        var notificationItem = notificationRequest.NotificationItemContainers?[0].NotificationItem;

        // Only adjustment, capture and cancel-or-refund events can complete a pending transaction.
        if(notificationItem.EventCode != "AUTHORISATION_ADJUSTMENT" &&
           notificationItem.EventCode != "CAPTURE" &&
           notificationItem.EventCode != "CANCEL_OR_REFUND")
        {
            return;
        }

        // The merchant reference must equal the id passed to StartTransactionTask; notifications
        // for other transactions are skipped.
        if(!_taskService.IsTransactionIdMatch(notificationItem.MerchantReference))
        {
            return;
        }

        _pluginLogger.Log(LoggingLevel.TRACE, $"HandleNotificationRequest(): {jsonRequestObject}");
        _taskService.SetTransactionTaskResult(notificationItem);
    }
}
