/*
 * Builds the shared parts of Adyen Terminal API stored-value requests from plugin settings, and
 * turns terminal replies back into readable text. The injected settings service decides the entry
 * mode, the acquirer data and the message header. Each header gets a fresh cryptographic random
 * ServiceID. Response handling matches the payload by type and passes its AdditionalResponse to
 * the string overload. That overload tries Base64 plus JSON first and falls back to URL decoding.
 * Beyond the two injected services the class holds no state, so its methods can be called in any
 * order.
 */
using Adyen.Model.ApplicationInformation;
using Adyen.Model.Terminal;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    /// <summary>
    /// The Adyen com implementation of the Base Request Services
    /// </summary>
    internal class BaseRequestService : IBaseRequestService
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        /// <summary>
        /// The identification of the Integrator of this plugin in an application
        /// </summary>
        private const string INTEGRATOR_NAME = "MelveDex";

        /// <summary>
        /// Constructor for Adyen Base Request Services
        /// </summary>
        /// <param name="settingsService"></param>
        /// <param name="pluginLogger"></param>
        public BaseRequestService(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Returns the supported EntryModes available for this integration
        /// </summary>
        /// <returns></returns>
        public EntryModeType[] GetEntryMode()
        {
            // Without the swipe setting only keyed entry is offered, and with it only the magnetic
            // stripe, so the result always holds exactly one mode.
            if (!_settingsService.GetValueBool(SettingType.SwipeGiftCard))
            {
                return new[] { EntryModeType.Keyed };
            }
            return new[] { EntryModeType.MagStripe };
        }

        /// <summary>
        /// Returns the SaleToAcquirerData for transactions
        /// </summary>
        /// <returns></returns>
        public SaleToAcquirerData GetAcquirerData()
        {
            // Integrator is fixed, while name and version come from settings. TenderOption is
            // ReceiptHandler only when printing is disabled and stays null otherwise.
            return new SaleToAcquirerData()
            {
                ApplicationInfo = new ApplicationInfo
                {
                    ExternalPlatform = new ExternalPlatform
                    {
                        Integrator = INTEGRATOR_NAME,
                        Name = _settingsService.GetValueString(SettingType.ApplicationManufacturer),
                        Version = _settingsService.GetValueString(SettingType.Version)
                    }
                },
                TenderOption = _settingsService.GetValueBool(SettingType.DisablePrinting) ? "ReceiptHandler" : null
            };
        }

        /// <summary>
        /// <para><b>Converts an AdditionalData string to SortedDictionary</b></para>
        /// <para>Takes a splittable string in the format of "Key1:Value1,Key2:Value2" and aggregates a Sorted Dictionary</para>
        /// </summary>
        /// <param name="additionalId"></param>
        /// <returns></returns>
        public SortedDictionary<string, string> GetAdditionalDataAsDictionary(string additionalId)
        {
            SortedDictionary<string, string> additionalDataDictionary = new SortedDictionary<string, string>();
            // For example, "A:1,B:2" gives {A:1, B:2}. An item without a colon throws
            // IndexOutOfRangeException and a repeated key makes Add throw ArgumentException. Only
            // the text between the first and second colon is kept, so "K:a:b" stores "a".
            foreach (var item in additionalId.Split(',').ToList())
            {
                additionalDataDictionary.Add(item.Split(':')[0], item.Split(':')[1]);
            }

            _pluginLogger.Log(LoggingLevel.INFO, $"Mapping '{additionalId}' To {additionalDataDictionary}");
            return additionalDataDictionary;
        }

        /// <summary>
        /// Gets the message PspReference from the Adyen Response
        /// </summary>
        /// <param name="originalReference"></param>
        /// <returns></returns>
        public string GetPspReference(string originalReference)
        {
            // Returns the segment after the first dot and ignores any later segments: "x.123"
            // gives "123" and "a.b.c" gives "b". Text without a dot comes back unchanged.
            if (originalReference.Split('.').Length > 1)
                return originalReference.Split('.')[1];
            return originalReference;
        }

        /// <summary>
        /// <para><b>Returns the default SaleToPOIRequest header message</b></para>
        /// <para>Will replace a null POIID if no setting exists</para>
        /// </summary>
        /// <returns></returns>
        public SaleToPOIRequest DefaultRequest()
        {
            // MessageCategory is always StoredValue, so callers needing another category must set
            // it on the returned request. A missing terminal ID becomes an empty string, while a
            // missing SaleId stays null.
            var request = new SaleToPOIRequest
            {
                MessageHeader = new MessageHeader
                {
                    MessageClass = MessageClassType.Service,
                    MessageType = MessageType.Request,
                    MessageCategory = MessageCategoryType.StoredValue,
                    ServiceID = GetRandom8Digits(),
                    SaleID = _settingsService.GetValueString(SettingType.SaleId),
                    POIID = _settingsService.GetValueString(SettingType.TerminalID) ?? string.Empty
                }
            };
            return request;
        }

        /// <summary>
        /// <para>Returns a random 8 digit ServiceID, padded with leading zeros.</para>
        /// <para>System.Random class not suitable for cryptographic use</para>
        /// </summary>
        public string GetRandom8Digits()
        {
            var randomNumber = new byte[4];
            RandomNumberGenerator.Create().GetBytes(randomNumber);
            // Four random bytes form an unsigned 32-bit value, and the modulo keeps its last eight
            // decimal digits. For example, 4294967295 gives 94967295, and 12345 is padded to
            // "00012345".
            var number = BitConverter.ToUInt32(randomNumber, 0) % 100000000;
            return string.Format("{0:D8}", number);
        }

        /// <summary>
        /// Gets the <see cref="SaleToPOIResponse"/> Additional Response as readable string
        /// </summary>
        public string GetAdditionalResponseString(SaleToPOIResponse adyenResponse)
        {
            // Event notifications return their details without any decoding. Each listed response
            // type goes through the string overload with isRefusalResponse left false. Any other
            // payload type, or a null payload, yields an empty string.
            switch (adyenResponse.MessagePayload)
            {
                case EventNotification eventNotification:
                    return eventNotification.EventDetails;
                case PaymentResponse paymentResponse:
                    return GetAdditionalResponseString(paymentResponse.Response.AdditionalResponse);
                case ReversalResponse reversalResponse:
                    return GetAdditionalResponseString(reversalResponse.Response.AdditionalResponse);
                case TransactionStatusResponse transactionStatusResponse:
                    return GetAdditionalResponseString(transactionStatusResponse.Response.AdditionalResponse);
                case GetTotalsResponse getTotalsResponse:
                    return GetAdditionalResponseString(getTotalsResponse.Response.AdditionalResponse);
                case ReconciliationResponse reconciliationResponse:
                    return GetAdditionalResponseString(reconciliationResponse.Response.AdditionalResponse);
                case LoginResponse loginResponse:
                    return GetAdditionalResponseString(loginResponse.Response.AdditionalResponse);
            }
            return "";
        }

        /// <summary>
        /// Gets the message AdditionalResponse as readable string
        /// </summary>
        /// <returns></returns>
        public string GetAdditionalResponseString(string additionalResponse, bool isRefusalResponse = false)
        {
            string responseString;
            try
            {
                // If Base64 decoding fails, for instance on plain or null text, the input is
                // treated as URL-encoded and returned at once, skipping the JSON parsing below.
                responseString = Encoding.UTF8.GetString(Convert.FromBase64String(additionalResponse));
                _pluginLogger.Log(LoggingLevel.INFO, responseString);
            }
            catch
            {
                responseString = HttpUtility.UrlDecode(additionalResponse);
                _pluginLogger.Log(LoggingLevel.INFO, responseString);
                return responseString;
            }
            try
            {
                // Text that is not JSON, or any exception while cutting out the reason, falls into
                // the empty catch, and the whole decoded string is returned.
                var additionalObject = JObject.Parse(responseString);
                // For refusals, refusalReason takes priority over message when both are present.
                if (isRefusalResponse && additionalObject["refusalReason"] != null)
                    return (string)additionalObject["refusalReason"];
                if (additionalObject["message"] != null)
                {
                    // A message without "Reason:" is returned whole. Otherwise the cut starts at
                    // "Reason: " in the whole decoded text and ends before the next period. For
                    // example, a message of "Declined. Reason: Low balance. Retry" yields "Reason:
                    // Low balance".
                    if (!additionalObject["message"].ToString().Contains("Reason:"))
                        return (string)additionalObject["message"];
                    var messageData = responseString.Substring(responseString.IndexOf("Reason: "));
                    if (!messageData.Contains(".")) return messageData;
                    return messageData.Substring(0, messageData.IndexOf("."));
                }
            }
            catch
            {
            }
            // Reached when the JSON has neither a usable refusalReason nor a message, or when
            // parsing failed.
            _pluginLogger.Log(LoggingLevel.INFO, "Additional response decoded: " + responseString);

            return responseString;
        }
    }
}
