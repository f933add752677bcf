/*
 * Turns raw webhook JSON into Adyen terminal display requests or notification requests and maps
 * display events to message text. Callers parse the text with JsonToJObject, use
 * IsSaleToPOIRequest or IsNotificationRequest to choose a converter, and then work with the typed
 * result. A display request is accepted only when it targets the configured terminal. Its event
 * code comes from a query-style ReferenceID and is mapped to a display message. Conversion errors
 * are logged and rethrown, so callers still see the original exception.
 */
using Adyen.Model.Notification;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using static MelveDex.Domain.EFT.EFTException;
using DisplayRequest = Adyen.Model.TerminalApi.DisplayRequest;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver;

internal class WebhookResponseService : IWebhookResponseService
{
    private readonly IPluginLogger _pluginLogger;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Built once per service instance and used only to translate event codes into display text.
    /// </summary>
    private readonly DisplayEventCodeMapper _displayEventCodeMapper;

    public WebhookResponseService(IPluginLogger pluginLogger, ISettingsService settingsService)
    {
        _pluginLogger = pluginLogger;
        _settingsService = settingsService;
        _displayEventCodeMapper = new DisplayEventCodeMapper();
    }

    public string GetDisplayMessage(SaleToPOIRequest saleToPOIRequest)
    {
        // Any payload other than a DisplayRequest, including a missing one, yields an empty
        // message without consulting the mapper.
        var displayRequest = saleToPOIRequest.MessagePayload as DisplayRequest;
        
        if (displayRequest == null)
        {
            return string.Empty;
        }

        var eventCode = GetEventCode(displayRequest);
        return _displayEventCodeMapper.GetDisplayMessageByKey(eventCode);
    }

    public string GetEventCode(DisplayRequest displayRequest)
    {
        // Only the first DisplayOutput entry is read; any others are ignored.
        var referenceId = displayRequest?.DisplayOutput[0]?.OutputContent?.PredefinedContent?.ReferenceID;
        if (string.IsNullOrEmpty(referenceId)) return string.Empty;

        // The ReferenceID is split on '&' and the first part starting with "event=" wins. For
        // example, "a=1&EVENT=X&event=Y" returns "X": the prefix check ignores case, but the
        // returned value keeps its case.
        var parts = referenceId.Split('&');
        foreach (var part in parts)
        {
            if (part.StartsWith("event=", StringComparison.OrdinalIgnoreCase))
                return part.Substring("event=".Length);
        }

        return string.Empty;
    }

    public bool IsDisplayRequestForTerminal(SaleToPOIRequest saleToPOIRequest)
    {
        if(saleToPOIRequest.MessagePayload is not DisplayRequest)
        {
            return false;
        }

        // This is an exact, case-sensitive comparison of the header POIID with the configured
        // TerminalID.
        return saleToPOIRequest.MessageHeader.POIID == _settingsService.GetValueString(SettingType.TerminalID);
    }

    public SaleToPOIRequest JObjectToSaleToPOIRequest(JObject jsonRequest)
    {
        try
        {
            if(!IsSaleToPOIRequest(jsonRequest))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "JObjectToSaleToPOIRequest: Request is not SaleToPOIRequest");
                throw new EFTException(EFTErrorCode.Unknown, "Could not parse the request");
            }

            if(jsonRequest["SaleToPOIRequest"]["DisplayRequest"] == null)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "JObjectToSaleToPOIRequest: Request payload is not DisplayRequest");
                // Without a payload, IsDisplayRequestForTerminal skips it.
                return new SaleToPOIRequest();
            }

            //Manual mapping needed because Adyen Library is unable to parse jsonRequest
            var saleToPOIRequest = new SaleToPOIRequest();

            // If MessageHeader is absent, ToObject is called on null and throws; the catch below
            // logs that exception and rethrows it.
            var messageHeader = jsonRequest["SaleToPOIRequest"]["MessageHeader"].ToObject<MessageHeader>();
            var displayRequest = jsonRequest["SaleToPOIRequest"]["DisplayRequest"].ToObject<DisplayRequest>();

            saleToPOIRequest.MessageHeader = messageHeader;
            saleToPOIRequest.MessagePayload = displayRequest; 

            return saleToPOIRequest;
        }
        catch(Exception ex)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"Error converting JSON to SaleToPOIRequest: {ex}"); 
            // A bare throw keeps the original stack trace, including for the EFTException raised
            // above, which is therefore logged twice.
            throw;
        }
    }

    public NotificationRequest JObjectToNotificationRequest(JObject jsonRequest)
    {
        try
        {
            if(!IsNotificationRequest(jsonRequest))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "JObjectToNotificationRequest: Request is not NotificationRequest");
                throw new EFTException(EFTErrorCode.Unknown, "Could not parse the request");
            }

            // Only the top-level presence of notificationItems is checked before the whole object
            // is deserialized.
            return jsonRequest.ToObject<NotificationRequest>();
        }
        catch(Exception ex)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"Error converting JSON to NotificationRequest: {ex}");
            throw;
        }
    }

    public bool IsSaleToPOIRequest(JObject jsonRequest)
    {
        // Key lookup is case-sensitive, so "saleToPOIRequest" is not recognised.
        return jsonRequest.ContainsKey("SaleToPOIRequest");
    }

    public bool IsNotificationRequest(JObject jsonRequest)
    {
        return jsonRequest.ContainsKey("notificationItems");
    }

    public JObject JsonToJObject(string jsonRequest)
    {
        try
        {
            // Malformed JSON, or JSON whose root is not an object, makes Parse throw; the
            // exception is logged and rethrown.
            return JObject.Parse(jsonRequest);
        }
        catch(Exception ex)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"Error parsing JSON request: {ex}");
            throw;
        }
    }
}
