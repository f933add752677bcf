/*
 * Builds the RestSharp requests sent to the terminal web service for pairing, for starting,
 * cancelling and fetching a transaction, for reports and for status. Each URL is the Endpoint
 * setting plus a path and a tid query from the TerminalID setting. Each request except pairing
 * carries a bearer token read from the key-value store under the ApiToken name. Settings and token
 * are read on every call, so a change applies to the next request built.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using RestSharp;
using System.Collections.Generic;
using Dalmero.Weblink.PAX.Standard.Com.Objects;

namespace MelveDex.Plugin.Dalmero.Weblink.Pax.Standard.Com
{
    internal class RequestHandler
    {
        private ISettingsService _settingsService;
        private readonly PluginLogger _pluginLogger;
        private readonly KeyValueStoreService _keyValueStoreService;

        public RequestHandler(EAManagement eam)
        {
            _pluginLogger = eam.PluginLogger;
            _keyValueStoreService = eam.keyValueStoreService;
            _settingsService = eam.GetSettingsService();
        }

        public IRestRequest CreatePairRequest(string pairingCode)
        {
            // Endpoint is joined with no separator, so it must already end with the path
            // delimiter. The pairing code goes in without URL encoding, no token is sent, and
            // RestSharp's default GET is used.
            return new RestRequest(_settingsService.GetValueString(SettingType.Endpoint) + "pair?tid=" + _settingsService.GetValueString(SettingType.TerminalID) + "&pairingCode=" + pairingCode);
        }

        public IRestRequest CreateTransactionRequest(BaseRequest request)
        {
            // The bool is written with .NET's bool formatting, giving disablePrinting=True or
            // disablePrinting=False.
            var restRequest = new RestRequest(_settingsService.GetValueString(SettingType.Endpoint) + "transaction?tid=" + _settingsService.GetValueString(SettingType.TerminalID) + "&disablePrinting=" + _settingsService.GetValueBool(SettingType.DisablePrinting), Method.POST);

            // With no stored token the empty-string default applies and the header is just Bearer
            // followed by a space.
            restRequest.AddHeader("Authorization", "Bearer " + _keyValueStoreService.GetString(SettingType.ApiToken.ToString(), ""));

            // Only purchases and refunds get their own bodies; any other BaseRequest type is sent
            // as a REVERSAL with no amount or reference.
            if (request is PurchaseRequest)
            {
                DataValidation.VerifyRequestData(request, _keyValueStoreService);
                // amountTrans excludes tip and cashback, which have their own fields, and all
                // three are scaled to minor units. A total of 12.50 with tip 1.00 and cashback
                // 2.00 gives amountTrans (12.50 - 3.00) * 100 = 950, amountGratuity 100 and
                // amountCashback 200.
                var body = new
                {
                    transactionType = DalmeroTransactionType.Sale,
                    amountTrans = (request.AmountBreakdown.TotalAmount - (request.AmountBreakdown.TipAmount + request.AmountBreakdown.CashbackAmount)) * 100,
                    amountGratuity = request.AmountBreakdown.TipAmount * 100,
                    amountCashback = request.AmountBreakdown.CashbackAmount * 100,
                    language = GetLanguage(),
                    userReference = request.TransactionId
                };
                restRequest.AddJsonBody(body);
                // An anonymous type's ToString lists its property names and values, so the whole
                // body is logged.
                _pluginLogger.Log(LoggingLevel.DEBUG, "raw request: " + body.ToString());
            }
            else if (request is RefundRequest)
            {
                DataValidation.VerifyRequestData(request, _keyValueStoreService);
                var body = new
                {
                    transactionType = DalmeroTransactionType.Refund,
                    amountTrans = request.AmountBreakdown.TotalAmount * 100,
                    userReference = request.TransactionId
                };
                restRequest.AddJsonBody(body);
            }
            else
            {
                DataValidation.VerifyRequestData(request, _keyValueStoreService);
                var body = new
                {
                    transactionType = DalmeroTransactionType.Reversal
                };
                restRequest.AddJsonBody(body);
            }

            return restRequest;
        }

        public IRestRequest CreateCancelRequest()
        {
            var restRequest = new RestRequest(_settingsService.GetValueString(SettingType.Endpoint) + "transaction?tid=" + _settingsService.GetValueString(SettingType.TerminalID), Method.DELETE);

            restRequest.AddHeader("Authorization", "Bearer " + _keyValueStoreService.GetString(SettingType.ApiToken.ToString(), ""));

            return restRequest;
        }

        public IRestRequest CreateGetTransactionRequest(string uti)
        {
            // The uti is the value ProcessTransactionResponse returns for the transaction-start
            // reply.
            IRestRequest restRequest = new RestRequest(_settingsService.GetValueString(SettingType.Endpoint) + "transaction?tid=" + _settingsService.GetValueString(SettingType.TerminalID) + "&uti=" + uti);

            restRequest.AddHeader("Authorization", "Bearer " + _keyValueStoreService.GetString(SettingType.ApiToken.ToString(), ""));

            return restRequest;
        }

        public IRestRequest CreateReportRequest(ReceiptType reportType)
        {
            // reportType is sent as the enum member's name, such as ZReport, which is the same
            // name ProcessReportResponse compares the reply against.
            var restRequest = new RestRequest(_settingsService.GetValueString(SettingType.Endpoint) + "reports?tid=" + _settingsService.GetValueString(SettingType.TerminalID) + "&disablePrinting=" + _settingsService.GetValueBool(SettingType.DisablePrinting) + "&reportType=" + reportType.ToString(), Method.GET);

            restRequest.AddHeader("Authorization", "Bearer " + _keyValueStoreService.GetString(SettingType.ApiToken.ToString(), ""));

            return restRequest;
        }

        public IRestRequest CreateStatusRequest()
        {
            var restRequest = new RestRequest(_settingsService.GetValueString(SettingType.Endpoint) + "status?tid=" + _settingsService.GetValueString(SettingType.TerminalID), Method.GET);

            restRequest.AddHeader("Authorization", "Bearer " + _keyValueStoreService.GetString(SettingType.ApiToken.ToString(), ""));

            return restRequest;
        }

        /// <summary>
        /// Returns the first available language whose name or code equals the Language setting,
        /// written as the code joined to its upper-case form, so code is gives is_IS. With no
        /// match, including an unset setting, it falls back to is_IS.
        /// </summary>
        private string GetLanguage()
        {
            string lang = _settingsService.GetValueString(SettingType.Language);

            List<Language> available = LanguageService.GetLangList();

            foreach (var language in available)
            {
                if (lang == language.Name || lang == language.Code)
                {
                    return language.Code + "_" + language.Code.ToUpper();
                }
            }

            return "is_IS";
        }
    }
}
