/*
 * Turns domain EFT requests into terminal request objects and then into RestSharp requests. Most
 * builders take the terminal password from settings as SecureString. The status and confirm
 * builders receive it from the caller instead. Amount-bearing builders validate the breakdown
 * first, then send TotalAmount in minor units (×100, truncated to int), and every request body
 * sets DaughterCompanyId to an empty string. CreateRestClient and CreateRestRequest each build a
 * Transaction from the same settings to get the base client and the full URL.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.SytaRen.GALVIVO.Requests;
using Newtonsoft.Json;
using RestSharp;
using System;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal class RequestHandler : IRequestHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        internal RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger) {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Validation runs before any field is read, so an invalid amount never produces a request.
        /// </summary>
        public TransactionRequest CreatePurchaseRequest(PurchaseRequest request)
        {
            ValidateAmount(request.AmountBreakdown);

            // Decimal to int truncates toward zero: 12.345 × 100 = 1234.5 is sent as 1234.
            return new TransactionRequest {
                SecureString = _settingsService.GetValueString(SettingType.Password),
                Request = new Requests.Request()
                {
                    TransactionId = request.TransactionId,
                    CurrencyCode = (int)request.AmountBreakdown.CurrencyCode,
                    Amount = (int)(request.AmountBreakdown.TotalAmount * 100),
                    InvoiceNumber = request.MerchantOrderId,
                    DaughterCompanyId= ""
                }
            };
        }

        /// <summary>
        /// Same shape as a purchase; the endpoint chosen by the caller tells the terminal it is a
        /// return.
        /// </summary>
        public TransactionRequest CreateRefundRequest(RefundRequest request)
        {
            ValidateAmount(request.AmountBreakdown);

            return new TransactionRequest {
                SecureString = _settingsService.GetValueString(SettingType.Password),
                Request = new Requests.Request()
                {
                    TransactionId = request.TransactionId,
                    CurrencyCode = (int)request.AmountBreakdown.CurrencyCode,
                    Amount = (int)(request.AmountBreakdown.TotalAmount * 100),
                    InvoiceNumber = request.MerchantOrderId,
                    DaughterCompanyId = ""
                }
            };
        }

        /// <summary>
        /// No amount is sent, so no validation runs; the terminal reverses by the original EFT
        /// transaction id, which OriginalIds must carry.
        /// </summary>
        public ReverseRequest CreateVoidRequest(VoidRequest request)
        {
            return new ReverseRequest {
                SecureString = _settingsService.GetValueString(SettingType.Password),
                Request = new Requests.Request1()
                {
                    TransactionId = request.TransactionId,
                    OriginalTransactionId = request.OriginalIds.EFTTransactionId,
                    DaughterCompanyId = ""
                }
            };
        }

        /// <summary>
        /// FinalAmount replaces the pre-authorised amount and is converted to minor units like a
        /// purchase amount.
        /// </summary>
        public PreAuthCompleteRequest CreateFinalizePreAuthRequest(FinalizePreAuthRequest request)
        {
            ValidateAmount(request.AmountBreakdown);

            return new PreAuthCompleteRequest {
                SecureString = _settingsService.GetValueString(SettingType.Password),
                Request = new Requests.PreAuthRequest()
                {
                    TransactionId = request.TransactionId,
                    OriginalTransactionId = request.OriginalIds.EFTTransactionId,
                    FinalAmount = (int)(request.AmountBreakdown.TotalAmount * 100),
                    InvoiceNumber = request.MerchantOrderId,
                    DaughterCompanyId = ""
                }
            };
        }

        /// <summary>
        /// Takes a PurchaseRequest but reads OriginalIds, so that field must be set to the
        /// pre-authorisation's EFT id; the whole TotalAmount is sent as the increment.
        /// </summary>
        public PreAuthIncrementRequest CreateIncrementPreAuthRequest(PurchaseRequest request)
        {
            ValidateAmount(request.AmountBreakdown);

            return new PreAuthIncrementRequest {
                SecureString = _settingsService.GetValueString(SettingType.Password),
                Request = new PreAuthIncrement()
                {
                    TransactionId = request.TransactionId,
                    OriginalTransactionId = request.OriginalIds.EFTTransactionId,
                    IncrementAmount = (int)(request.AmountBreakdown.TotalAmount * 100),
                    InvoiceNumber = request.MerchantOrderId,
                    DaughterCompanyId = ""
                }
            };
        }

        /// <summary>
        /// The secure string is passed in rather than read from settings, so a caller can poll with
        /// the value used for the original request.
        /// </summary>
        public ResultOrStatusRequest CreateResultOrStatusRequest(string transactionId, string secureString)
        {
           return new ResultOrStatusRequest {
               TransactionId = transactionId,
               SecureString = secureString
            };
        }

        /// <summary>
        /// The flag tells the terminal whether to confirm or reject the pending transaction named
        /// by transactionId.
        /// </summary>
        public ConfirmRequest CreateConfirmRequest(string secureString, string transactionId, bool confirm) 
        {
            return new ConfirmRequest {
                SecureString = secureString,
                TransactionId = transactionId,
                Confirm = confirm
            };
        }

        /// <summary>
        /// The closing id is the first dash-separated group of a new GUID, i.e. eight hex
        /// characters, and is generated on each call.
        /// </summary>
        public ClosingRequest CreateZreport()
        {
            return new ClosingRequest
            {
                SecureString = _settingsService.GetValueString(SettingType.Password),
                Request = new ClosingRequest.Closing()
                {
                    TransactionId = Guid.NewGuid().ToString().Split('-')[0],
                    DaughterCompanyId = ""
                }
            };
        }

        /// <summary>
        /// No request body is needed, so an empty string stands in as the request object.
        /// </summary>
        public object CreateGetLastTransactionRequest()
        {
            return string.Empty;
        }

        /// <summary>
        /// Checks total, tip and cashback for being negative or beyond the uint range. Each check
        /// is tagged with its ParamName so the caller can tell which amount failed.
        /// </summary>
        private void ValidateAmount(AmountBreakdown amountBreakdown)
        {
            AmountService.ValidateAmountNotNegative(ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, amountBreakdown.TotalAmount);

            AmountService.ValidateAmountNotNegative(ParamName.TipAmount, amountBreakdown.TipAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TipAmount, amountBreakdown.TipAmount);

            AmountService.ValidateAmountNotNegative(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
        }

        /// <summary>
        /// The RestSharp client wraps the Transaction's configured client, built from the current
        /// settings.
        /// </summary>
        public IRestClient CreateRestClient()
        {
            var client = new Transaction(_settingsService);
            return new RestClient(client.Client);
        }

        /// <summary>
        /// Serialises with Newtonsoft, indented and with null properties omitted, so unset optional
        /// fields are absent from the JSON rather than sent as null.
        /// </summary>
        public RestRequest CreateRestRequest<T>(T request, string url, Method method)
        {

            var client = new Transaction(_settingsService);
            // Transaction.Request maps the relative url to the address used for this call.
            RestRequest? restRequest = new(client.Request(url), method);
            restRequest?.AddJsonBody(JsonConvert.SerializeObject(request, Formatting.Indented, new JsonSerializerSettings {
                NullValueHandling = NullValueHandling.Ignore }));
            return restRequest;
        }   
    }
}
