/*
 * Turns host requests and transaction ids into JSON bodies for the payment service using
 * Newtonsoft.Json. Every body carries the API key and user name read from settings at call time,
 * so a changed setting applies to the next request without rebuilding the handler. Each builder
 * logs its body at TRACE level after MaskSecrets replaces the API key, then returns the unmasked
 * text for sending.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RazorPay.Models.Requests;
using Newtonsoft.Json;
using System;

namespace MelveDex.Plugin.RazorPay
{
    internal class RequestHandler : IRequestHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        public string CreatePurchaseRequest(PurchaseRequest purchaseRequest)
        {
            // Amount is copied from TotalAmount without conversion. The host's TransactionId
            // becomes ExternalRefNumber, the same field CreateGetLastTransactionRequest fills from
            // its argument. DeviceId is the TerminalID setting followed by a pipe and a fixed
            // suffix, so terminal T1 becomes "T1|" plus that suffix.
            string razorPayRequest = JsonConvert.SerializeObject(
                new RazorStartPayRequest
                {
                    Amount = purchaseRequest.AmountBreakdown.TotalAmount,
                    ExternalRefNumber = purchaseRequest.TransactionId,
                    AppKey = _settingsService.GetValueString(SettingType.ApiKey),
                    Username = _settingsService.GetValueString(SettingType.UserName),
                    Mode = _settingsService.GetValueString(SettingType.PaymentMode),
                    PushTo = new PushTo
                    {
                        DeviceId = _settingsService.GetValueString(SettingType.TerminalID) + "|ezetap_android"
                    }
                });

            // Logging a masked copy keeps the key out of trace output while the caller still
            // receives the real body.
            _pluginLogger.Log(LoggingLevel.TRACE, "StartPayRequest: " + MaskSecrets(razorPayRequest));

            return razorPayRequest;
        }

        public string CreateRefundRequest(RefundRequest refundRequest)
        {
            // The refund points at the earlier transaction through OriginalIds.EFTTransactionId
            // and carries its own TotalAmount; no comparison with the original amount is made
            // here.
            string razorPayRequest = JsonConvert.SerializeObject(
                new RazorRefundRequest
                {
                    Amount = refundRequest.AmountBreakdown.TotalAmount,
                    AppKey = _settingsService.GetValueString(SettingType.ApiKey),
                    Username = _settingsService.GetValueString(SettingType.UserName),
                    OriginalTransactionId = refundRequest.OriginalIds.EFTTransactionId
                });

            _pluginLogger.Log(LoggingLevel.TRACE, "RefundRequest: " + MaskSecrets(razorPayRequest));

            return razorPayRequest;
        }

        public string CreateVoidRequest(VoidRequest voidRequest)
        {
            // A void names only the earlier EFT transaction id; no amount is sent.
            string razorPayRequest = JsonConvert.SerializeObject(
                new RazorVoidRequest
                {
                    AppKey = _settingsService.GetValueString(SettingType.ApiKey),
                    Username = _settingsService.GetValueString(SettingType.UserName),
                    TxnId = voidRequest.OriginalIds.EFTTransactionId
                });

            _pluginLogger.Log(LoggingLevel.TRACE, "VoidRequest: " + MaskSecrets(razorPayRequest));

            return razorPayRequest;
        }

        public string CreateStatusRequest(string currentTransactionId)
        {
            // The id passed in is sent as OrigP2pRequestId, the same field that identifies the
            // transaction in CreateCancelRequest.
            string razorPayRequest = JsonConvert.SerializeObject(
                new RazorStatusRequest
                {
                    AppKey = _settingsService.GetValueString(SettingType.ApiKey),
                    Username = _settingsService.GetValueString(SettingType.UserName),
                    OrigP2pRequestId = currentTransactionId
                });

            _pluginLogger.Log(LoggingLevel.TRACE, "StatusRequest: " + MaskSecrets(razorPayRequest));

            return razorPayRequest;
        }

        public string CreateCancelRequest(string currentTransactionId)
        {
            // Cancel addresses a DeviceId built in the same format as the purchase request, from
            // the TerminalID setting.
            string razorPayRequest = JsonConvert.SerializeObject(
                new RazorCancelRequest
                {
                    AppKey = _settingsService.GetValueString(SettingType.ApiKey),
                    Username = _settingsService.GetValueString(SettingType.UserName),
                    OrigP2pRequestId = currentTransactionId,
                    PushTo =  new PushTo
                    {
                        DeviceId = _settingsService.GetValueString(SettingType.TerminalID) + "|ezetap_android"
                    }
                });

            _pluginLogger.Log(LoggingLevel.TRACE, "CancelRequest: " + MaskSecrets(razorPayRequest));

            return razorPayRequest;
        }
        
        public string CreateGetLastTransactionRequest(string transactionId)
        {
            string razorPayRequest = JsonConvert.SerializeObject(
                new RazorGetLastTransRequest
                {
                    AppKey = _settingsService.GetValueString(SettingType.ApiKey),
                    Username = _settingsService.GetValueString(SettingType.UserName),
                    ExternalRefNumber = transactionId
                });

            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastTrans: " + MaskSecrets(razorPayRequest));

            return razorPayRequest;
        }
        
        public string CreateGetReceiptRequest(string receiptUrl, bool isMerchantCopy)
        {
            // The shortcode is the last path segment of the receipt URL, and isMerchantCopy is
            // sent as given.
            string razorPayRequest = JsonConvert.SerializeObject(
                new RazorGetReceiptRequest
                {
                    AppKey = _settingsService.GetValueString(SettingType.ApiKey),
                    Username = _settingsService.GetValueString(SettingType.UserName),
                    Data = new ReceiptData
                    {
                        Type = "norneno_receipt_api",
                        Payload = new ReceiptPayload
                        {
                            ShortCode = GetShortCodeFromUrl(receiptUrl),
                            IsMerchantCopy = isMerchantCopy
                        }
                    }
                });

            _pluginLogger.Log(LoggingLevel.TRACE, "GetReceipt: " + MaskSecrets(razorPayRequest));

            return razorPayRequest;
        }

        public string CreateGetReportRequest()
        {
            // Both dates are the local current date in yyyy-MM-dd form, so the summary covers
            // today only, for the configured user, who appears both at the top level and in the
            // payload.
            string razorPayRequest = JsonConvert.SerializeObject(
                new RazorReportRequest
                {
                    AppKey = _settingsService.GetValueString(SettingType.ApiKey),
                    Username = _settingsService.GetValueString(SettingType.UserName),
                    Data = new ReportData
                    {
                        Type = "norneno_shiftSummary",
                        Payload = new ReportPayload
                        {
                            Username = _settingsService.GetValueString(SettingType.UserName),
                            StartDate = DateTime.Now.ToString("yyyy-MM-dd"),
                            EndDate = DateTime.Now.ToString("yyyy-MM-dd")
                        }
                    }
                });

            _pluginLogger.Log(LoggingLevel.TRACE, "GetReportRequest: " + MaskSecrets(razorPayRequest));
            return razorPayRequest;
        }

        private string MaskSecrets(string request)
        {
            string appKey = _settingsService.GetValueString(SettingType.ApiKey);
            // Masking is skipped when the key is null or empty, because string.Replace throws on
            // an empty search value. With key K, every occurrence of K in the body becomes ***;
            // only the key is masked.
            return string.IsNullOrEmpty(appKey) || request == null ? request : request.Replace(appKey, "***");
        }

        private static string GetShortCodeFromUrl(string url)
        {
            // Empty segments are dropped, so a trailing slash is ignored: "a/b/XYZ/" splits into
            // a, b, XYZ and returns XYZ. A null URL throws NullReferenceException. A URL that is
            // empty or made only of slashes leaves no parts, so the index becomes -1 and
            // IndexOutOfRangeException is thrown.
            var urlParts = url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return urlParts[urlParts.Length - 1];
        }
    }
}
