/*
 * Connects the payment engine to a hosted card payment service. It can save a card for a customer,
 * run a checkout with optional 3D verification, make a refund and look up a transaction. Each
 * operation builds a REST request with RequestHandler, sends it through eam.DAL.ExecuteAsync, and
 * maps the JSON reply with ResponseHandler or directly with Json.NET. When the host returns a
 * redirect URL, the URL is raised through the UrlGenerated events. The call then waits in
 * ExecuteAsync on a TaskCompletionSource stored in webhookResponses until ResponseRecievedAsync
 * completes it or the configured timeout passes. EngineException passes through; any other failure
 * is logged and wrapped in an EFTException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ECOM;
using RestSharp;
using Newtonsoft.Json;
using MelveDex.Plugin.Rapyd.JsonResponses;
using MelveDex.Domain.ExternalAccessoryManagement;
using CheckoutResponse = MelveDex.Domain.ECOM.CheckoutResponse;
using RefundResponse = MelveDex.Domain.ECOM.RefundResponse;
using RefundRequest = MelveDex.Domain.ECOM.RefundRequest;

namespace MelveDex.Plugin.Rapyd
{
    /// <summary>
    /// One instance serves as the payment operations and the webhook receiver, so the operations
    /// that wait and the webhooks that release them share the same webhookResponses map.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IECOM, IWebhookReceiver
    {
        /// <summary>
        /// Supplies the settings service, the data access layer used for every HTTP call, and the
        /// plugin logger.
        /// </summary>
        private EAManagement eam;
        /// <summary>
        /// These capability flags are constants. Only IsReferencedRefund returns true and every
        /// other flag returns false, so none of them depend on settings or state.
        /// </summary>
        public bool IsCashbackFromPOS { get { return false; } }
        public bool IsCashbackOnTerminal { get { return false; } }
        public bool IsTipFromPOS { get { return false; } }
        public bool IsTipOnTerminal { get { return false; } }
        public bool IsSurchargeFromPOS { get { return false; } }
        public bool IsTaxFromPOS { get { return false; } }
        public bool IsManualEntryFromPOS { get { return false; } }
        public bool IsMOTOFromPOS { get { return false; } }
        public bool IsTokenInResponse { get { return false; } }
        public bool IsTokenEFT { get { return false; } }
        public bool IsReferencedRefund { get { return true; } }
        public bool IsStandaloneRefund { get { return false; } }
        public bool IsVoidAny { get { return false; } }
        public bool IsProductLevelBlocking { get { return false; } }
        public bool IsVoucher { get { return false; } }
        public bool IsReceiptInResponse { get { return false; } }
        public bool IsVoidHandledAsRefund { get { return false; } }
        public bool IsForceFlagPossible { get { return false; } }
        public bool IsInstallmentFromPOS { get { return false; } }
        public bool IsInstallmentFromPED { get { return false; } }
        /// <summary>
        /// Both events are raised from PublishUrlGenerated. UrlGeneratedEngine also receives the
        /// connection id that was passed into the operation.
        /// </summary>
        public event PaymentUrlGenerated UrlGenerated;
        public event PaymentUrlGeneratedEngine UrlGeneratedEngine;
        /// <summary>
        /// Holds the pending webhook waits. The key is the host customer id when adding a payment
        /// method, or the customer token during a 3D checkout. Every access locks the dictionary
        /// itself. Dictionary.Add throws if the same key is already pending, and the caller's
        /// generic catch turns that into an EFTException.
        /// </summary>
        private Dictionary<string, TaskCompletionSource<CheckoutResponse>> webhookResponses = new Dictionary<string, TaskCompletionSource<CheckoutResponse>>();

        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Handlers are not kept as fields. Each operation creates its own RequestHandler and
        /// ResponseHandler from the settings service and this logger.
        /// </summary>
        public EFT(EAManagement eam)
        {
            this.eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Makes a request to add a payment method
        /// </summary>
        /// <param name="paymentMethodRequest">Request object to add a payment method</param>
        /// <param name="connectionId">WebSocket coonection id</param>
        /// <returns>Payment method Response</returns>
        public async Task<PaymentMethodResponse> AddPaymentMethodAsync(PaymentMethodRequest paymentMethodRequest, string connectionId)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "AddPaymentMethodAsync()");
            try
            {
                _pluginLogger.Log(LoggingLevel.TRACE, paymentMethodRequest.ToString());

                var requestHandler = new RequestHandler(eam.GetSettingsService(), _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);
                var customerResponse = new CustomerResponse();

                //Create customer if it does not exist in Rapyd
                if (string.IsNullOrEmpty(paymentMethodRequest.Customer.PSPCustomerID))
                {
                    // A null or empty PSPCustomerID means the host has no customer record yet, so
                    // one is created first and its returned id is used from here on.
                    var createCustomerRequest = requestHandler.CreateCustomer(paymentMethodRequest.Customer);
                    var createCustomerResponse = await eam.DAL.ExecuteAsync(createCustomerRequest);
                    customerResponse = responseHandler.ProcessCustomerResponse(createCustomerResponse);

                    // The host reports failure in the body status, not as an HTTP exception, so
                    // the literal string "ERROR" is compared.
                    if (customerResponse.Status.Status == "ERROR")
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "Could not add payment method " + customerResponse.Status.Message);
                        throw new EFTException(EFTException.EFTErrorCode.HostConnection, $"Unable to add payment method {customerResponse.Status.Message}");
                    }
                }
                else
                {
                    // For a known customer only the id is copied into the same response object, so
                    // the token request and the webhook key below use one id on both paths.
                    customerResponse.Data.Id = paymentMethodRequest.Customer.PSPCustomerID;
                }
                // Asks for a card token for that customer. Its Data.RedirectUrl is what gets
                // published to the client.
                var getCustomerTokenRequest = requestHandler.CreateCardToken(customerResponse);
                var getCustomerTokenResponse = await eam.DAL.ExecuteAsync(getCustomerTokenRequest);
                var customerToken = responseHandler.ProcessCustomerTokenResponse(getCustomerTokenResponse);

                if (customerToken.Status.Status == "ERROR")
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Could not create card token " + customerToken.Status.Message);
                    throw new EFTException(EFTException.EFTErrorCode.HostConnection, $"Unable to add payment method {customerToken.Status.Message}");
                }

                // The URL is published before the wait is registered. ExecuteAsync then holds this
                // call until a webhook with this customer id arrives or the timeout passes.
                PublishUrlGenerated(customerToken.Data.RedirectUrl, connectionId);

                var tcs = new TaskCompletionSource<CheckoutResponse>();
                // The key is the customer id, which must match the Customer.PSPCustomerID that
                // ResponseRecievedAsync looks up.
                lock (webhookResponses) webhookResponses.Add(customerResponse.Data.Id, tcs);
                var checkoutResponse = await ExecuteAsync(tcs.Task, customerResponse.Data.Id);
                // The result is built from the webhook payload, not from the token response.
                var paymentMethodResponse = responseHandler.ProcessPaymentMethodResponse(checkoutResponse, paymentMethodRequest);
                _pluginLogger.Log(LoggingLevel.TRACE, paymentMethodResponse.ToString());
                return paymentMethodResponse;
            }
            catch (EngineException)
            {
                // EngineException is rethrown unchanged, keeping its type and code. Every other
                // exception, including the EFTExceptions thrown above, is logged and wrapped as
                // Unknown.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in AddPaymentMethodAsync: " + e?.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete add payment method", e);
            }
        }
        /// <summary>
        /// Makes a checkout request
        /// </summary>
        /// <param name="checkoutRequest">Request object for checkout</param>
        /// <param name="connectionId">WebSocket coonection id</param>
        /// <returns>CheckoutResponse object</returns>
        public async Task<CheckoutResponse> CheckoutAsync(CheckoutRequest checkoutRequest, string connectionId)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Checkout()");
            try
            {
                _pluginLogger.Log(LoggingLevel.TRACE, checkoutRequest.ToString());

                var requestHandler = new RequestHandler(eam.GetSettingsService(), _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);
                CheckoutResponse checkoutResponse = new CheckoutResponse();
                var request = requestHandler.CreateCheckout(checkoutRequest);
                var response = await eam.DAL.ExecuteAsync(request);
                // The reply is deserialized here only to read the status and the 3D fields. The
                // raw response is still what ProcessCheckoutResponse maps later.
                var rapydResponse = JsonConvert.DeserializeObject<JsonResponses.CheckoutResponse>(response.Content);
                _pluginLogger.Log(LoggingLevel.TRACE, $"Checkout content: {response.Content}");

                // A host error does not throw. The caller gets a CheckoutResponse with
                // Status.Error, the requested amount and the host's message.
                if (rapydResponse.Status.Status == "ERROR")
                {
                    CheckoutResponse errorCheckoutResponse = new CheckoutResponse();

                    errorCheckoutResponse.Payment.Amount = checkoutRequest.Amount;
                    errorCheckoutResponse.Status = Status.Error;
                    errorCheckoutResponse.Message = rapydResponse.Status.Message;

                    _pluginLogger.Log(LoggingLevel.TRACE, errorCheckoutResponse.ToString());
                    return errorCheckoutResponse;
                }

                // The 3D wait happens only when next_action is "3d_verification" and a redirect
                // URL is present. For example, that value with a URL publishes the URL and waits
                // on the customer token. Any other next_action, or an empty URL, goes straight to
                // mapping.
                if (rapydResponse.Data.NextAction == "3d_verification" && !string.IsNullOrEmpty(rapydResponse.Data.RedirectUrl))
                {
                    PublishUrlGenerated(rapydResponse.Data.RedirectUrl, connectionId);
                    var tcs = new TaskCompletionSource<CheckoutResponse>();
                    // The key is the customer token, so the webhook's Customer.PSPCustomerID must
                    // carry that token for this wait to end.
                    lock (webhookResponses) webhookResponses.Add(rapydResponse.Data.CustomerToken, tcs);
                    var executeResponse = await ExecuteAsync(tcs.Task, rapydResponse.Data.CustomerToken);
                    // Only an error result from the webhook is returned. On success the webhook
                    // payload is dropped and the result is built from the first checkout reply.
                    if (executeResponse.Status == Status.Error)
                    {
                        return executeResponse;
                    }
                }

                checkoutResponse = responseHandler.ProcessCheckoutResponse(response, checkoutRequest);
                _pluginLogger.Log(LoggingLevel.TRACE, checkoutResponse.ToString());
                return checkoutResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in CheckoutAsync: " + e?.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete checkout", e);
            }
        }

        /// <summary>
        /// Awaits the webhook response. Either receives a response from the websocket on ResponseRecieved or times out
        /// </summary>
        /// <param name="webhookTask">TaskCompletionSource that the webhook task has to finish</param>
        /// <param name="id">the webhook response id</param>
        /// <exception cref="EAException">EAErrorCode: Timeout - if wait for webhook response exceeds wait time in settings</exception>
        private async Task<CheckoutResponse> ExecuteAsync(Task<CheckoutResponse> webhookTask, string id)
        {
            // The setting is in seconds and Task.Delay takes milliseconds. The default of 120
            // becomes 120000 ms.
            var timeOutSec = eam.GetSettingsService().GetValueInt(SettingType.TimeoutValue) * 1000;
            var timeoutTask = Task.Delay(timeOutSec);
            // Whichever task finishes first wins. If the webhook arrives first, the delay task is
            // left running rather than cancelled.
            if (await Task.WhenAny(webhookTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                // On timeout the pending entry is removed under the lock. A late webhook then
                // finds nothing and is ignored, and the same key can be registered again.
                lock (webhookResponses)
                {
                    if (webhookResponses.TryGetValue(id, out var tcs))
                    {
                        webhookResponses.Remove(id);
                    }
                }
                // The caller's catch blocks decide whether this ConnectionTimeout is rethrown as
                // is or wrapped.
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }
            // The webhook task has already completed at this point, so this only unwraps its
            // response.
            return await webhookTask;
        }

        /// <summary>
        /// Webhook entry point. It finds the waiting operation by Customer.PSPCustomerID, removes
        /// it from the map and completes its task. An unknown or already timed-out id leaves tcs
        /// null, and the response is dropped.
        /// </summary>
        public Task ResponseRecievedAsync(CheckoutResponse response)
        {
            TaskCompletionSource<CheckoutResponse> tcs = null;
            lock (webhookResponses)
            {
                if (webhookResponses.TryGetValue(response.Customer.PSPCustomerID, out tcs))
                {
                    webhookResponses.Remove(response.Customer.PSPCustomerID);
                }
            }
            // The task is completed outside the lock, so an awaiting continuation that runs
            // synchronously here does not run while the lock is held. TrySetResult does not throw
            // if the task has already completed.
            tcs?.TrySetResult(response);
            return Task.CompletedTask;
        }

         /// <summary>
         /// Both events get the same URL. The null-conditional calls let either event have no
         /// subscribers.
         /// </summary>
         private void PublishUrlGenerated(string url, string connectionId)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(PublishUrlGenerated)}(): Message={url}");
            UrlGeneratedEngine?.Invoke(url, connectionId);
            UrlGenerated?.Invoke(url);
        }

        /// <summary>
        /// Https Refund Request
        /// </summary>
        public async Task<RefundResponse> RefundAsync(RefundRequest refundRequest, string connectionId)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundAsync()");
            try
            {
                 _pluginLogger.Log(LoggingLevel.TRACE, refundRequest.ToString());
    
                var requestHandler = new RequestHandler(eam.GetSettingsService(), _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);
                RefundResponse refundResponse = new RefundResponse();
                // Refunds are a single request with no webhook wait.
                var request = requestHandler.CreateRefund(refundRequest);
                var response = await eam.DAL.ExecuteAsync(request);
                var rapydResponse = JsonConvert.DeserializeObject<JsonResponses.RefundResponse>(response.Content);
                _pluginLogger.Log(LoggingLevel.TRACE, $"Refund content: {response.Content}");

                // As in checkout, the literal status "ERROR" produces a RefundResponse carrying
                // Status.Error and the host message instead of an exception.
                if (rapydResponse.Status.Status == "ERROR")
                {
                    RefundResponse errorRefundResponse = new RefundResponse();

                    errorRefundResponse.Status = Status.Error;
                    errorRefundResponse.Message = rapydResponse.Status.Message;

                    _pluginLogger.Log(LoggingLevel.TRACE, errorRefundResponse.ToString());
                    return errorRefundResponse;
                }
                refundResponse = responseHandler.ProcessRefundResponse(response, refundRequest);
                
                _pluginLogger.Log(LoggingLevel.TRACE, refundResponse.ToString());
                return refundResponse;
            }catch (EngineException)
            {
                throw;
            }
            catch(Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in RefundAsync: " + e?.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete refund", e);
            }
        }
        /// <summary>
        /// Gets transactinon status from Rapyd
        /// </summary>
        /// <param name="originalPayment">Payment to search for</param>
        public async Task<CheckoutResponse> GetTransactionAsync(Payment originalPayment)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetTransactionAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, $"Payment: {originalPayment}");

            try
            {
                var requestHandler = new RequestHandler(eam.GetSettingsService(), _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);
                // The payment is looked up by its TransactionID. This path never waits for a
                // webhook.
                var request = requestHandler.CreateGetTransaction(originalPayment.TransactionID);
                var response = await eam.DAL.ExecuteAsync(request);
                var getTransactionResponse = JsonConvert.DeserializeObject<JsonResponses.CheckoutResponse>(response.Content);

                if (getTransactionResponse.Status.Status == "ERROR")
                {
                    // The error result repeats the original payment's amount alongside the host
                    // message.
                    return new CheckoutResponse()
                    {
                        Payment = { Amount = originalPayment.Amount },
                        Status = Status.Error,
                        Message = getTransactionResponse.Status.Message
                    };
                }

                // A minimal CheckoutRequest holding only the host-reported amount lets the
                // checkout mapper be reused for a status lookup.
                var checkoutRequest = new CheckoutRequest();
                checkoutRequest.Amount = getTransactionResponse.Data.Amount;

                var checkoutResponse = responseHandler.ProcessCheckoutResponse(response, checkoutRequest);

                return checkoutResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransactionAsync: " + e?.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete GetTransaction", e);
            }
        }
    }
}
