/*
 * Builds and sends REST calls to a card payment service for purchases, EBT purchases, refunds,
 * voids, transaction lookups, pre-authorizations and their updates and captures, and gift card
 * activation, reload, balance and deactivation. Each public method validates the transaction id
 * where it applies and creates a request object from the settings service. It fills the request's
 * JSON body from the caller's request and the cached settings, adds the shared headers, logs the
 * serialized body and sends it through one timed executor. Settings are read once in the
 * constructor, except that the gift card methods read the terminal id again on each call.
 */
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Telsarel.Standard.Requests;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using BaseRequest = MelveDex.Domain.EFT.BaseRequest;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;
using Card = MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects.Card;
using Balance = MelveDex.Plugin.Telsarel.Standard.Requests.Balance;
using System.Threading;

namespace MelveDex.Plugin.Telsarel.Standard
{
    /// <summary>
    /// Each operation uses its own RestClient and RestRequest, and the only state shared between
    /// calls is the read-only settings cached at construction.
    /// </summary>
    internal class RequestHandler
    {
        /// <summary>
        /// Logger taken from the accessory manager. The request methods write their serialized JSON
        /// body to it at INFO level, and validation failures and timeouts are logged at ERROR.
        /// </summary>
        private readonly PluginLogger _pluginLogger;
        private readonly ISettingsService settingsService;
        /// <summary>
        /// Milliseconds to wait before ExecuteAsync gives up. It is the configured seconds value
        /// times 1000, so a setting of 30 becomes 30000.
        /// </summary>
        private readonly int timeout = 0;
        private readonly int clerkId = 0;
        /// <summary>
        /// Sent as the AccessToken header on every request by AddDefaultHeaders.
        /// </summary>
        private readonly string accessToken = "";
        /// <summary>
        /// Terminal id used when a card request carries no token. The gift card methods do not use
        /// this field and read the setting again instead.
        /// </summary>
        private readonly string terminalId = "";
        /// <summary>
        /// Kept as a string because it goes into the JSON ReceiptColumns field and the void
        /// ReceiptColumns header. For example, a width setting of 40 is stored as "40".
        /// </summary>
        private readonly string receiptWidth = "";
        private readonly string postalCode = "";

        /// <summary>
        /// Copies the settings into the readonly fields once, so a later change to these settings
        /// is not picked up by this instance. The exception is the terminal id in the gift card
        /// calls.
        /// </summary>
        public RequestHandler(ISettingsService settingsService, EAManagement eam)
        {
            this.settingsService = settingsService;
            timeout = settingsService.GetValueInt(SettingType.TimeoutValue) * 1000;
            clerkId = settingsService.GetValueInt(SettingType.OperatorID);
            accessToken = settingsService.GetValueString(SettingType.ApiToken);
            terminalId = settingsService.GetValueString(SettingType.TerminalID);
            receiptWidth = settingsService.GetValueInt(SettingType.ReceiptLineWidth).ToString();
            postalCode = settingsService.GetValueString(SettingType.PostalCode);
            this._pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Sends a sale. The payment source is either the stored card token or the configured
        /// terminal, and exactly one of Card and Device is nulled so that only the other is
        /// serialized. Tip is included, and partial authorization is requested.
        /// </summary>
        public async Task<IRestResponse> PurchaseAsync(PurchaseRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Purchase(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            // With no token the terminal reads the card, so Card is cleared. With a token the
            // token identifies the card, so Device is cleared.
            if (string.IsNullOrEmpty(lsRequest.Token))
            {
                request.JsonRequest.Device.TerminalId = terminalId;
                request.JsonRequest.Card = null;
            }
            else
            {
                request.JsonRequest.Card.Token.Value = lsRequest.Token;
                request.JsonRequest.Device = null;
            }
            // This runs after the token branch, so a gift card sale always sends a new card object
            // that carries only the type. Any token set above is replaced, and Device stays null
            // if a token was present.
            if(lsRequest.TenderType == TenderType.GiftCard)
            {
                request.JsonRequest.Card = new Card()
                {
                    Type = "GC"
                };
            }
            // The timestamp comes from local time with its UTC offset appended, as built by
            // GetDateTime.
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Clerk.NumericId = clerkId;
            // The same caller transaction id is used as both the invoice and the customer
            // reference.
            request.JsonRequest.Transaction.Invoice = lsRequest.TransactionId;
            request.JsonRequest.Transaction.PurchaseCard.CustomerReference = lsRequest.TransactionId;
            request.JsonRequest.Transaction.PurchaseCard.DestinationPostalCode = postalCode;
            request.JsonRequest.Transaction.PurchaseCard.ProductDescriptors.Add("LS Pay");
            request.JsonRequest.ReceiptColumns = receiptWidth;
            request.JsonRequest.Amount.Total = lsRequest.AmountBreakdown.TotalAmount;
            request.JsonRequest.Amount.Tax = lsRequest.AmountBreakdown.TaxAmount;
            request.JsonRequest.Amount.Tip = lsRequest.AmountBreakdown.TipAmount;
            request.JsonRequest.ApiOptions.Add("ALLOWPARTIALAUTH");
            // The body is serialized by Newtonsoft here and passed to RestSharp as a ready string.
            // The logged text is therefore exactly the text that is sent.
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// Works like PurchaseAsync, with three differences: there is no gift card branch, no tip
        /// and no partial-authorization option. Instead, the EBT option is chosen from ebtType.
        /// </summary>
        public async Task<IRestResponse> EBTPurchaseAsync(PurchaseRequest lsRequest, string ebtType)
        {
            ValidateRequest(lsRequest);
            var request = new Purchase(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            if (string.IsNullOrEmpty(lsRequest.Token))
            {
                request.JsonRequest.Device.TerminalId = terminalId;
                request.JsonRequest.Card = null;
            }
            else
            {
                request.JsonRequest.Card.Token.Value = lsRequest.Token;
                request.JsonRequest.Device = null;
            }
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Clerk.NumericId = clerkId;
            request.JsonRequest.Transaction.Invoice = lsRequest.TransactionId;
            request.JsonRequest.Transaction.PurchaseCard.CustomerReference = lsRequest.TransactionId;
            request.JsonRequest.Transaction.PurchaseCard.DestinationPostalCode = postalCode;
            request.JsonRequest.Transaction.PurchaseCard.ProductDescriptors.Add("LS Pay");
            request.JsonRequest.ReceiptColumns = receiptWidth;
            request.JsonRequest.Amount.Total = lsRequest.AmountBreakdown.TotalAmount;
            request.JsonRequest.Amount.Tax = lsRequest.AmountBreakdown.TaxAmount;
            // The match is exact and case-sensitive. For example, "CASH" adds EBTCASH, while
            // "cash" or any other value adds no option at all and the request goes out as a plain
            // purchase body.
            switch (ebtType)
            {
                case "CASH":
                    request.JsonRequest.ApiOptions.Add("EBTCASH");
                    break;
                case "FOOD":
                    request.JsonRequest.ApiOptions.Add("EBTFOOD");
                    break;
                case "WITHDRAWAL":
                    request.JsonRequest.ApiOptions.Add("EBTWITHDRAW");
                    break;
            }
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// Sends a refund with the caller's transaction id as the invoice. There is no
        /// purchase-card block and no tip.
        /// </summary>
        public async Task<IRestResponse> RefundAsync(RefundRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Refund(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            if (string.IsNullOrEmpty(lsRequest.Token))
            {
                request.JsonRequest.Device.TerminalId = terminalId;
                request.JsonRequest.Card = null;
            }
            else
            {
                request.JsonRequest.Card.Token.Value = lsRequest.Token;
                request.JsonRequest.Device = null;
            }
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Clerk.NumericId = clerkId;
            request.JsonRequest.ReceiptColumns = receiptWidth;
            request.JsonRequest.Transaction.Invoice = lsRequest.TransactionId;
            // The original EFT transaction id is sent as VendorReference only when it is present.
            // When OriginalIds is null or its id is empty, the refund goes out without any link to
            // the original sale.
            if(lsRequest.OriginalIds != null && !string.IsNullOrEmpty(lsRequest.OriginalIds.EFTTransactionId))
            {
                request.JsonRequest.Transaction.VendorReference = lsRequest.OriginalIds.EFTTransactionId;
            }
            request.JsonRequest.Amount.Total = lsRequest.AmountBreakdown.TotalAmount;
            request.JsonRequest.Amount.Tax = lsRequest.AmountBreakdown.TaxAmount;
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// Sends a void with no JSON body. The transaction to void is identified only by the
        /// Invoice header. ValidateRequest checks the new TransactionId, not the original id that
        /// is actually sent.
        /// </summary>
        public async Task<IRestResponse> VoidAsync(VoidRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Requests.Void(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            restRequest.AddHeader("ReceiptColumns", receiptWidth);
            // OriginalIds is dereferenced here without a null check. A null value therefore throws
            // before any HTTP call is made.
            _pluginLogger.Log(LoggingLevel.INFO, "Voiding EFTTransactionId: " + lsRequest.OriginalIds.EFTTransactionId);
            restRequest.AddHeader("Invoice", lsRequest.OriginalIds.EFTTransactionId);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// Looks up a transaction by the caller's TransactionId, passed in the Invoice header.
        /// Unlike the other methods, this id is not checked by ValidateRequest.
        /// </summary>
        public async Task<IRestResponse> GetTransactionAsync(TransactionIdentification ids)
        {
            var request = new Requests.GetTransaction(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            restRequest.AddHeader("Invoice", ids.TransactionId);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// Same body as PurchaseAsync without the tip or the gift card branch, but built on the
        /// Authorization request type so that funds are only reserved.
        /// </summary>
        public async Task<IRestResponse> PreAuthAsync(PurchaseRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Authorization(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            if (string.IsNullOrEmpty(lsRequest.Token))
            {
                request.JsonRequest.Device.TerminalId = terminalId;
                request.JsonRequest.Card = null;
            }
            else
            {
                request.JsonRequest.Card.Token.Value = lsRequest.Token;
                request.JsonRequest.Device = null;
            }
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Clerk.NumericId = clerkId;
            request.JsonRequest.Transaction.Invoice = lsRequest.TransactionId;
            request.JsonRequest.Transaction.PurchaseCard.CustomerReference = lsRequest.TransactionId;
            request.JsonRequest.Transaction.PurchaseCard.DestinationPostalCode = postalCode;
            request.JsonRequest.Transaction.PurchaseCard.ProductDescriptors.Add("LS Pay");
            request.JsonRequest.ReceiptColumns = receiptWidth;
            request.JsonRequest.Amount.Total = lsRequest.AmountBreakdown.TotalAmount;
            request.JsonRequest.Amount.Tax = lsRequest.AmountBreakdown.TaxAmount;
            request.JsonRequest.ApiOptions.Add("ALLOWPARTIALAUTH");
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }


        /// <summary>
        /// Reuses the Authorization request type to change an existing pre-authorization. The
        /// invoice is the original EFT transaction id, while the customer reference is the new
        /// TransactionId. OriginalIds must be non-null or this throws.
        /// </summary>
        public async Task<IRestResponse> UpdatePreAuthAsync(PurchaseRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Authorization(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            if (string.IsNullOrEmpty(lsRequest.Token))
            {
                request.JsonRequest.Device.TerminalId = terminalId;
                request.JsonRequest.Card = null;
            }
            else
            {
                request.JsonRequest.Card.Token.Value = lsRequest.Token;
                request.JsonRequest.Device = null;
            }
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Clerk.NumericId = clerkId;
            // Pointing the invoice at the original EFT id is what ties this call to the earlier
            // pre-authorization, instead of creating a new one.
            request.JsonRequest.Transaction.Invoice = lsRequest.OriginalIds.EFTTransactionId;
            request.JsonRequest.Transaction.PurchaseCard.CustomerReference = lsRequest.TransactionId;
            request.JsonRequest.Transaction.PurchaseCard.DestinationPostalCode = postalCode;
            request.JsonRequest.Transaction.PurchaseCard.ProductDescriptors.Add("LS Pay");
            request.JsonRequest.ReceiptColumns = receiptWidth;
            request.JsonRequest.Amount.Total = lsRequest.AmountBreakdown.TotalAmount;
            request.JsonRequest.Amount.Tax = lsRequest.AmountBreakdown.TaxAmount;
            request.JsonRequest.ApiOptions.Add("ALLOWPARTIALAUTH");
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// Captures a pre-authorization through the Capture request type. The original EFT
        /// transaction id is the invoice, and the final total, tip and tax are sent.
        /// </summary>
        public async Task<IRestResponse> FinalizeAsync(FinalizePreAuthRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Capture(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            if (string.IsNullOrEmpty(lsRequest.Token))
            {
                request.JsonRequest.Device.TerminalId = terminalId;
                request.JsonRequest.Card = null;
            }
            else
            {
                request.JsonRequest.Card.Token.Value = lsRequest.Token;
                request.JsonRequest.Device = null;
            }
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Clerk.NumericId = clerkId;
            request.JsonRequest.Transaction.Invoice = lsRequest.OriginalIds.EFTTransactionId;
            request.JsonRequest.Amount.Total = lsRequest.AmountBreakdown.TotalAmount;
            request.JsonRequest.Amount.Tip = lsRequest.AmountBreakdown.TipAmount;
            request.JsonRequest.Amount.Tax = lsRequest.AmountBreakdown.TaxAmount;
            request.JsonRequest.ReceiptColumns = receiptWidth;
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// The gift card methods always use the terminal, with no token branch. The terminal id is
        /// read from settings on each call rather than from the cached field.
        /// </summary>
        public async Task<IRestResponse> ActivateAsync(GiftCardRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Activate(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Transaction.Invoice = lsRequest.TransactionId;
            request.JsonRequest.Amount.Total = lsRequest.AmountBreakdown.TotalAmount;
            request.JsonRequest.Amount.Tax = lsRequest.AmountBreakdown.TaxAmount;
            request.JsonRequest.Amount.Tip = lsRequest.AmountBreakdown.TipAmount;
            request.JsonRequest.Device.TerminalId = settingsService.GetValueString(SettingType.TerminalID);
            // "N" marks the card as not present when it was keyed manually. Otherwise the value is
            // "Y".
            request.JsonRequest.Card.Present = lsRequest.ManualEntry ? "N" : "Y";
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// Reload uses the same fields as Activate, with the amount being the value to add.
        /// </summary>
        public async Task<IRestResponse> AddValueAsync(GiftCardRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Reload(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Transaction.Invoice = lsRequest.TransactionId;
            request.JsonRequest.Device.TerminalId = settingsService.GetValueString(SettingType.TerminalID);
            request.JsonRequest.Amount.Total = lsRequest.AmountBreakdown.TotalAmount;
            request.JsonRequest.Amount.Tax = lsRequest.AmountBreakdown.TaxAmount;
            request.JsonRequest.Amount.Tip = lsRequest.AmountBreakdown.TipAmount;
            request.JsonRequest.Card.Present = lsRequest.ManualEntry ? "N" : "Y";
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }


        /// <summary>
        /// A balance inquiry sends no amount. Only the timestamp, invoice, terminal and
        /// card-present flag are sent.
        /// </summary>
        public async Task<IRestResponse> BalanceInquiryAsync(GiftCardRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Balance(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Transaction.Invoice = lsRequest.TransactionId;
            request.JsonRequest.Device.TerminalId = settingsService.GetValueString(SettingType.TerminalID);
            request.JsonRequest.Card.Present = lsRequest.ManualEntry ? "N" : "Y";
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// Deactivation always sends the fixed reason text "Deactivated", whatever the caller's
        /// request contains.
        /// </summary>
        public async Task<IRestResponse> DeactivateAsync(GiftCardRequest lsRequest)
        {
            ValidateRequest(lsRequest);
            var request = new Deactivate(settingsService);
            var client = new RestClient(request.EndPoint);
            var restRequest = new RestRequest(request.URL, request.Method);
            restRequest = AddDefaultHeaders(restRequest);
            request.JsonRequest.DateTime = GetDateTime();
            request.JsonRequest.Card.DeactivationReason = "Deactivated";
            request.JsonRequest.Card.Present = lsRequest.ManualEntry ? "N" : "Y";
            request.JsonRequest.Device.TerminalId = settingsService.GetValueString(SettingType.TerminalID);
            request.JsonRequest.Transaction.Invoice = lsRequest.TransactionId;
            string jsonRequestString = JsonConvert.SerializeObject(request.JsonRequest);
            restRequest.AddJsonBody(jsonRequestString);
            _pluginLogger.Log(LoggingLevel.INFO, "Request: " + jsonRequestString);
            return await ExecuteAsync(restRequest, client);
        }

        /// <summary>
        /// Returns local time with milliseconds and a signed UTC offset. TimeSpan custom formats
        /// never print a sign, so the sign is added by hand and the hours and minutes are formatted
        /// from the offset. For example, an offset of -05:00 gives "-" followed by "05:00". An
        /// offset of zero counts as non-negative and gives "+00:00".
        /// </summary>
        private string GetDateTime()
        {
            //ex. 2019-01-01T09:17:32.579-05:00
            var now = DateTime.Now;
            var dateToReturn = now.ToString("yyyy-MM-ddTHH:mm:ss.fff");

            var offset = System.TimeZoneInfo.Local.GetUtcOffset(now);
            // new TimeSpan() is zero, so only offsets west of UTC take the minus branch.
            if (offset < new TimeSpan())
            {
                dateToReturn += "-";
            }
            else
            {
                dateToReturn += "+";
            }
            dateToReturn += offset.ToString("hh") + ":" + offset.ToString("mm");
            return dateToReturn;
        }

        /// <summary>
        /// Adds the headers shared by all calls: JSON content type, interface identity and the
        /// access token. It returns the same instance it was given, so callers can reassign their
        /// variable.
        /// </summary>
        private RestRequest AddDefaultHeaders(RestRequest restRequest)
        {
            restRequest.AddHeader("Content-type", "application/json");
            restRequest.AddHeader("InterfaceVersion", "2.44.0.1");
            restRequest.AddHeader("InterfaceName", "MelveDex");
            restRequest.AddHeader("CompanyName", "MelriVik");
            restRequest.AddHeader("AccessToken", accessToken);
            return restRequest;
        }

        /// <summary>
        /// Rejects any TransactionId that long.TryParse cannot read. Null, empty, non-numeric text
        /// such as "12A", and values above the Int64 maximum such as "9223372036854775808" all
        /// throw before anything is sent. Negative values such as "-5" and values with surrounding
        /// spaces pass.
        /// </summary>
        private void ValidateRequest(BaseRequest request)
        {
            if (!long.TryParse(request.TransactionId, out _))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TransactionID is not an integer or is higher than int64 max, ID: " + request.TransactionId);
                throw new EFTArgumentException(EFTException.EFTErrorCode.Unknown, ParamName.TransactionId, "TransactionID is not an integer or is higher than int64 max");
            }
        }

        /// <summary>
        /// Races the HTTP call against a Task.Delay of the configured timeout. If the delay
        /// finishes first, a ConnectionTimeout exception is thrown. The HTTP task is not cancelled
        /// and keeps running, and its result is discarded.
        /// </summary>
        private async Task<IRestResponse> ExecuteAsync(RestRequest restRequest, RestClient client)
        {
            var httpTask = client.ExecuteAsync(restRequest);
            var timeoutTask = Task.Delay(timeout);
            if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }
            // At this point httpTask has already completed, so this await only unwraps the
            // response. RestSharp transport errors are returned inside the response rather than
            // thrown here.
            var response = await httpTask;

            return response;
        }
    }
}
