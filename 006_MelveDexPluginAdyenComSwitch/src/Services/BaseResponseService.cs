/*
 * Turns Adyen terminal responses into short readable messages and logs what the terminal sent.
 * HandleResponseErrorCondition maps a response's error condition to a fixed text. For some
 * conditions it adds text taken from the additional response. The SaleToPOIResponse overload picks
 * out the payload's additional response and passes it to the string overload. That overload
 * decodes it as Base64 UTF-8 or, failing that, URL-decodes it, then tries to pull a field out of
 * it as JSON.
 */
using System;
using System.Text;
using Adyen.Model.TerminalApi;
using MelveDex.Domain;
using Newtonsoft.Json.Linq;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    internal class BaseResponseService : Interfaces.IBaseResponseService
    {
        /// <summary>
        /// Injected logger used by every method here; the decoded additional response is logged at
        /// INFO each time it is decoded.
        /// </summary>
        private readonly IPluginLogger _pluginLogger;

        public BaseResponseService(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public string HandleResponseErrorCondition(Response response)
        {
            ErrorConditionType? errorConditionType = response.ErrorCondition;

            // The additional response is decoded here for the debug line even when the returned
            // text does not use it, so NotAllowed and Refusal decode and log it twice.
            _pluginLogger.Log(LoggingLevel.DEBUG, $"ResponseConstructor.HandleResponseErrorCondition() - ErrorCondition: {response.ErrorCondition} - Adyen message: {GetAdditionalResponseString(response.AdditionalResponse)}");

            // A null condition, or any enum value not listed below, falls through to the
            // unknown-error text. For null the interpolated value is empty, giving "Unknown error
            // , please see logs".
            if (errorConditionType != null)
            {
                switch (errorConditionType)
                {
                    case ErrorConditionType.Aborted:
                        return "Request aborted";
                    case ErrorConditionType.Busy:
                        return "Terminal busy, try again";
                    case ErrorConditionType.Cancel:
                        return "Transaction canceled";
                    case ErrorConditionType.InsertedCard:
                        return "Inserted card";
                    case ErrorConditionType.DeviceOut:
                        return "Terminal inactive";
                    case ErrorConditionType.MessageFormat:
                        return "Missing parameter or malformed request. See log for details.";
                    case ErrorConditionType.InvalidCard:
                        return "Invalid card";
                    case ErrorConditionType.NotAllowed:
                        // With an empty additional response this yields "Not allowed - ".
                        return $"Not allowed - {GetAdditionalResponseString(response.AdditionalResponse)}";
                    case ErrorConditionType.NotFound:
                        return "Not found";
                    case ErrorConditionType.PaymentRestriction:
                        return "Payment restriction";
                    case ErrorConditionType.Refusal:
                        // The refusal flag makes the JSON refusalReason field win over message; an
                        // empty additional response returns an empty string.
                        return GetAdditionalResponseString(response.AdditionalResponse, true);
                    case ErrorConditionType.UnavailableDevice:
                        return "Unable to connect to device";
                    case ErrorConditionType.UnavailableService:
                        return "Unable to connect to gateway";
                    case ErrorConditionType.UnreachableHost:
                        return "Unable to connect to host";
                    case ErrorConditionType.WrongPIN:
                        return "Wrong PIN";
                }
            }

            return $"Unknown error {errorConditionType}, please see logs";
        }

        public string GetAdditionalResponseString(SaleToPOIResponse adyenResponse)
        {
            // Type patterns never match a null payload, so null and any unlisted payload type
            // reach the default. EventNotification returns EventDetails without decoding. The
            // null-conditional on Response turns a missing Response into null, which the string
            // overload maps to an empty string.
            switch (adyenResponse.MessagePayload)
            {
                case EventNotification _:
                    return ((EventNotification) adyenResponse.MessagePayload).EventDetails;
                case PaymentResponse _:
                    return GetAdditionalResponseString(((PaymentResponse) adyenResponse.MessagePayload).Response
                        ?.AdditionalResponse);
                case ReversalResponse _:
                    return GetAdditionalResponseString(((ReversalResponse) adyenResponse.MessagePayload).Response
                        ?.AdditionalResponse);
                case TransactionStatusResponse _:
                    return GetAdditionalResponseString(((TransactionStatusResponse) adyenResponse.MessagePayload)
                        .Response?.AdditionalResponse);
                case GetTotalsResponse _:
                    return GetAdditionalResponseString(((GetTotalsResponse) adyenResponse.MessagePayload).Response
                        ?.AdditionalResponse);
                case ReconciliationResponse _:
                    return GetAdditionalResponseString(((ReconciliationResponse) adyenResponse.MessagePayload)
                        .Response?.AdditionalResponse);
                case LoginResponse _:
                    return GetAdditionalResponseString(((LoginResponse) adyenResponse.MessagePayload).Response
                        ?.AdditionalResponse);
                default:
                    return "";
            }
        }

        public string GetAdditionalResponseString(string additionalResponse, bool isRefusalResponse = false)
        {
            // Returns before any decoding or logging, so nothing is written to the log for empty
            // input.
            if (string.IsNullOrEmpty(additionalResponse))
                return string.Empty;

            string msg;
            try
            {
                // FromBase64String throws on text that is not valid Base64, which sends control to
                // the URL-decode fallback.
                byte[] encodedDataAsBytes = Convert.FromBase64String(additionalResponse);
                msg = Encoding.UTF8.GetString(encodedDataAsBytes);
                _pluginLogger.Log(LoggingLevel.INFO, msg);
            }
            catch
            {
                // Text that is not Base64 is returned right after URL-decoding, with no JSON field
                // extraction.
                msg = System.Web.HttpUtility.UrlDecode(additionalResponse);
                _pluginLogger.Log(LoggingLevel.INFO, msg);
                return msg;
            }

            try
            {
                // Accessing a missing property on the dynamic JObject yields null rather than
                // throwing. Text that is not JSON throws here and is returned whole.
                dynamic jObject = JObject.Parse(msg);
                if (isRefusalResponse && jObject.refusalReason != null)
                    return jObject.refusalReason;
                if (jObject.message != null)
                {
                    if (!jObject.message.ToString().Contains("Reason:"))
                        return jObject.message;
                    // The search runs over the whole JSON text, not only the message value. For
                    // {"message":"Refused. Reason: Expired card. Retry"} this keeps "Reason:
                    // Expired card. Retry\"}", and the next step cuts it to "Reason: Expired
                    // card".
                    msg = msg.Substring(msg.IndexOf("Reason: ", StringComparison.Ordinal));
                    // Without a period, control falls through and returns everything from "Reason:
                    // " to the end of the JSON text.
                    if (msg.Contains("."))
                        return msg.Substring(0, msg.IndexOf(".", StringComparison.Ordinal));
                }
            }
            catch
            {
                //parsing resulted in an exception because response is not json
            }

            return msg;
        }
    }
}
