/*
 * Receives Rapyd webhook POSTs at webhook/Rapyd/{pluginId}, logs the envelope, and turns each
 * supported event type into a CheckoutResponse. That response is handed, with the plugin id taken
 * from the route, to EngineServiceController.Instance.ReturnResponseFromWebhook. Post picks the
 * branch from the event type. ResponseHandler holds the parsing for completed payments and
 * customer updates, plus the masking helper used for logs. The envelope's untyped data is turned
 * back into JSON text and deserialized again into a class for each event. Any exception is logged,
 * and an Error response is still forwarded when a customer id had already been filled in.
 */
using MelveDex.Domain.ECOM;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using MelraRen.Core;
using MelraRen.Controllers;
using MelveDex.Domain;

namespace MelraRen.Controllers.Rapyd
{
    // Webhook for Rapyd
    [ApiController]
    [Route("webhook/[controller]")]
    public class RapydController : ControllerBase
    {
        /// <summary>
        /// Created with the same "Webhook" name that ResponseHandler gives its static logger.
        /// </summary>
        LogService logService;

        /// <summary>
        /// ASP.NET Core builds a new controller for each request by default, so each webhook call
        /// gets its own LogService instance.
        /// </summary>
        public RapydController()
        {
            logService = new LogService("Webhook");
        }

        // Rapyd will call the webhook with POST request
        [HttpPost("{pluginId}")]
        public void Post(string pluginId,[FromBody] RapydBodyBase rapydBody)
        {
            // checkoutResponse is declared outside the try so the catch can see what a branch
            // filled in before it threw. Because every exception is caught and the action returns
            // void, Rapyd receives an empty 200 response even when processing fails.
            CheckoutResponse checkoutResponse = new CheckoutResponse();
            RefundResponse refundResponse = new RefundResponse();
            try
            {
                // An envelope with no data is dropped quietly: nothing is logged, and nothing is
                // forwarded to the engine.
                if (rapydBody?.Data == null) return;
                logService.ServiceLog(LoggingLevel.INFO, $"ID: {rapydBody.ID}");
                logService.ServiceLog(LoggingLevel.INFO, $"Rapyd Webhook Type: {rapydBody.Type}");
                logService.ServiceLog(LoggingLevel.INFO, $"Operation ID: {rapydBody.OperationId}");
                logService.ServiceLog(LoggingLevel.INFO, $"Status: {rapydBody.Status}");
                logService.ServiceLog(LoggingLevel.INFO, $"Created At: {rapydBody.CreatedAt}");
                // The whole data JSON goes through GetMaskedData, which keeps only its first and
                // last characters. For a JSON object the log shows "{", a run of asterisks, then
                // "}". Readable fields are logged later by the ToString overrides of each event's
                // class.
                logService.ServiceLog(LoggingLevel.INFO, $"Body: {ResponseHandler.GetMaskedData(rapydBody.Data.ToString())}");


                // Event types are matched as exact, case-sensitive strings. A type not listed
                // below is only logged.
                if (rapydBody.Type == "PAYMENT_COMPLETED")
                {
                    // ProcessPaymentCompleted replaces Customer and Card and sets Success, so this
                    // branch always forwards the result.
                    checkoutResponse = ResponseHandler.ProcessPaymentCompleted(rapydBody, checkoutResponse);
                    EngineServiceController.Instance.ReturnResponseFromWebhook(checkoutResponse,pluginId);
                }
                else if (rapydBody.Type == "CUSTOMER_UPDATED")
                {
                    checkoutResponse = ResponseHandler.ProcessCustomerUpdated(rapydBody, checkoutResponse);
                    // When ProcessCustomerUpdated finds a pending 3-D Secure step it sets
                    // Verification, and in that case this call forwards nothing.
                    if (checkoutResponse.Status != Status.Verification)
                    {
                        EngineServiceController.Instance.ReturnResponseFromWebhook(checkoutResponse,pluginId);
                    }
                }
                else if (rapydBody.Type == "PAYMENT_METHOD_CANCELED")
                {
                    // For Webhook add card card cancelled
                    AddPaymentData addPayment = JsonConvert.DeserializeObject<AddPaymentData>(rapydBody.Data.ToString());
                    // Only the customer id is read from the cancelled payload; the card fields
                    // keep whatever the new CheckoutResponse holds.
                    logService.ServiceLog(LoggingLevel.INFO, $"Response Body: {addPayment.ToString()}");
                    // Once PSPCustomerID is set, an exception later in this branch still lets the
                    // catch block forward an Error response.
                    checkoutResponse.Customer.PSPCustomerID = addPayment.Id;
                    checkoutResponse.Status = Status.Cancelled;
                    checkoutResponse.Message = rapydBody.Type;
                    EngineServiceController.Instance.ReturnResponseFromWebhook(checkoutResponse,pluginId);
                }
                else if (rapydBody.Type == "PAYMENT_FAILED")
                {
                    // For Webhook payment failed
                    RapydBodyFailed rapydBodyFailed = JsonConvert.DeserializeObject<RapydBodyFailed>(rapydBody.Data.ToString());
                    logService.ServiceLog(LoggingLevel.INFO, $"Response Body: {rapydBodyFailed.ToString()}");
                    // Setting the customer id first has the same effect here: a later exception
                    // still ends in an Error response being forwarded.
                    checkoutResponse.Customer.PSPCustomerID = rapydBodyFailed.CustomerToken;
                    checkoutResponse.Customer.Name = rapydBodyFailed?.PaymentMethodData?.Name;
                    PaymentMethodData paymentMethod = rapydBodyFailed.PaymentMethodData;
                    // The mask is the BIN, six asterisks, then the last four digits, e.g. BIN
                    // "411111" and last4 "1111" give "411111******1111". Null parts concatenate as
                    // empty, so with no payment method data this leaves just "******".
                    checkoutResponse.Card.MaskedCardNumber = paymentMethod?.BinDetails?.BinNumber + "******" + paymentMethod?.Last4;
                    // Month and year are joined with a slash, e.g. "12" and "27" give "12/27".
                    // Missing values leave only "/".
                    checkoutResponse.Card.CardExpiryDate = paymentMethod?.ExpirationMonth + "/" + paymentMethod?.ExpirationYear;
                    checkoutResponse.Card.CardIssuer = paymentMethod?.Type;
                    checkoutResponse.Card.CardToken = paymentMethod?.Id;
                    checkoutResponse.Status = Status.Error;  // To show that is redirecting from Rapyd
                    // The message carries Rapyd's failure text instead of the event type used by
                    // the other branches.
                    checkoutResponse.Message = rapydBodyFailed.FailureMessage;
                    EngineServiceController.Instance.ReturnResponseFromWebhook(checkoutResponse,pluginId);
                }
                else if (rapydBody.Type == "REFUND_COMPLETED")
                {
                    // For Rapyd return plugin not nessasary
                   
                }
                else if (rapydBody.Type == "PAYMENT_REFUND_REJECTED")
                {
                    // For Rapyd return plugin not nessasary
                }
            }
            catch (Exception ex)
            {
                // The exception is logged through its ToString, which includes the stack trace.
                logService.ServiceLog(LoggingLevel.ERROR, $"Exception in WebHook: {ex}");
                // If the exception has sent the response to the POS then, no need to time out
                if (!String.IsNullOrEmpty(checkoutResponse.Customer.PSPCustomerID))
                {
                    logService.ServiceLog(LoggingLevel.INFO, $"Able to return response from WebHook");
                    // Any status a branch had set is replaced by Error before the response is
                    // forwarded again.
                    checkoutResponse.Status = Status.Error;
                    EngineServiceController.Instance.ReturnResponseFromWebhook(checkoutResponse,pluginId);
                }
                else
                {
                    logService.ServiceLog(LoggingLevel.INFO, $"Not able to return response from webhook, need to timeout");
                }
            }

        }
    }

    /// <summary>
    /// Static helpers that copy fields from deserialized Rapyd payloads onto the CheckoutResponse
    /// passed in, and return that same object.
    /// </summary>
    public class ResponseHandler
    {
        /// <summary>
        /// One static logger serves every call to these helpers.
        /// </summary>
        static LogService logService = new LogService("Webhook");
        // To Process Rapyd Webhook Payment Completed
        public static CheckoutResponse ProcessPaymentCompleted(RapydBodyBase rapydBody, CheckoutResponse response)
        {
            // The data object is turned back into JSON text and parsed into PaymentData. Its
            // ToString then gives the log line.
            PaymentData paymentData = JsonConvert.DeserializeObject<PaymentData>(rapydBody.Data.ToString());
            logService.ServiceLog(LoggingLevel.INFO, $"Response Body: {paymentData.ToString()}");
            // A fresh Customer replaces the response's one, whereas the other helpers write into
            // the existing response.Customer.
            Customer customer = new Customer();
            customer.Name = paymentData.PaymentMethodData.Name;
            customer.PSPCustomerID = paymentData.CustomerToken;

            // Card is rebuilt as well. Its mask is eleven asterisks plus last4, e.g.
            // "***********4242", with no BIN prefix unlike the other branches.
            response.Card = new Card()
            {
                CardToken = paymentData.PaymentMethodData.Id,
                MaskedCardNumber = "***********" + paymentData.PaymentMethodData.Last4,
                CardExpiryDate = paymentData.PaymentMethodData.ExpirationMonth + "/" + paymentData.PaymentMethodData.ExpirationYear,
                CardIssuer = paymentData.PaymentMethodData.Type
            };
            response.Customer = customer;
            response.Status = Status.Success;
            response.Message = rapydBody.Type;
            // Payment is written in place, so response.Payment must already exist. The payment id
            // becomes the transaction id.
            response.Payment.Amount = paymentData.OriginalAmount;
            response.Payment.TransactionID = paymentData.Id;
            return response;
        }
        // To process Rapyd success adding card
        public static CheckoutResponse ProcessCustomerUpdated(RapydBodyBase rapydBody, CheckoutResponse response)
        {
            // This payload carries the customer id, the holder name, the default payment method id
            // and the list of saved payment methods.
            AddPaymentData rapydAddPaymentData = JsonConvert.DeserializeObject<AddPaymentData>(rapydBody.Data.ToString());
            logService.ServiceLog(LoggingLevel.INFO, $"Response Body: {rapydAddPaymentData.ToString()}");
            response.Customer.PSPCustomerID = rapydAddPaymentData.Id;
            response.Customer.Name = rapydAddPaymentData.Name;
            string defaultCard = rapydAddPaymentData.DefaultPaymentMethod;
            // Card details come from the method whose id equals default_payment_method, or else
            // from the first listed method. With no methods, only the default id is stored, as the
            // token.
            if (rapydAddPaymentData.PaymentMethods?.Data.Count > 0)
            {
                if (rapydAddPaymentData.PaymentMethods.Data.FirstOrDefault(c => c.Id == defaultCard) != null)
                {
                    Datum data = rapydAddPaymentData.PaymentMethods.Data.FirstOrDefault(c => c.Id == defaultCard);

                    response.Card.MaskedCardNumber = data.BinDetails?.BinNumber + "******" + data.Last4;
                    response.Card.CardExpiryDate = data.ExpirationMonth + "/" + data.ExpirationYear;
                    response.Card.CardIssuer = data.Type;
                    response.Card.CardToken = data.Id;
                    // 3DS is only for specific payment methods
                    if (data.NextAction == "3d_verification")
                    {
                        response.Status = Status.Verification;
                    }
                }
                else
                {
                    // Fallback when no entry matches the default id: e.g. default "card_B" with
                    // methods [card_A] gives card_A's mask, expiry, type and token.
                    response.Card.MaskedCardNumber = rapydAddPaymentData.PaymentMethods.Data[0]?.BinDetails?.BinNumber + "******" + rapydAddPaymentData.PaymentMethods.Data[0].Last4;
                    response.Card.CardExpiryDate = rapydAddPaymentData.PaymentMethods.Data[0]?.ExpirationMonth + "/" + rapydAddPaymentData.PaymentMethods.Data[0].ExpirationYear;
                    response.Card.CardIssuer = rapydAddPaymentData.PaymentMethods.Data[0]?.Type;
                    response.Card.CardToken = rapydAddPaymentData.PaymentMethods.Data[0]?.Id;
                    // 3DS is only for specific payment methods
                    if (rapydAddPaymentData.PaymentMethods.Data[0]?.NextAction == "3d_verification")
                    {
                        response.Status = Status.Verification;
                    }
                }
            }
            else
            {
                // Without a method list, the token is the bare default id, and mask, expiry and
                // issuer stay as they were.
                response.Card.CardToken = rapydAddPaymentData.DefaultPaymentMethod;
            }
            response.Message = rapydBody.Type;
            // Success is applied last so that a Verification set above survives. A next_action of
            // "3d_verification" keeps Verification, and any other value ends as Success.
            if (response.Status!=Status.Verification)
                response.Status = Status.Success;
            return response;
        }

        /// <summary>
        /// Copies the customer token, holder name and payment method id, then sets Success. When
        /// next_action is "3d_verification", Message is replaced with redirect_url and Status
        /// becomes Verification.
        /// </summary>
        public static CheckoutResponse ProcessPaymentSucceeded(RapydBodyBase rapydBody, CheckoutResponse response)
        {
            RapydPaymentSucceeded rapydPaymentSucceeded = JsonConvert.DeserializeObject<RapydPaymentSucceeded>(rapydBody.Data.ToString());
            logService.ServiceLog(LoggingLevel.INFO, $"Response Body: {rapydPaymentSucceeded.ToString()}");
            response.Customer.PSPCustomerID = rapydPaymentSucceeded.CustomerToken;
            response.Customer.Name = rapydPaymentSucceeded.PaymentMethodData.Name;
            response.Card.CardToken = rapydPaymentSucceeded.PaymentMethod;
            response.Message = rapydBody.Type;
            response.Status = Status.Success;

            if (rapydPaymentSucceeded.NextAction == "3d_verification")
            {
                response.Message = rapydPaymentSucceeded.RedirectUrl;
                response.Status = Status.Verification;
            }
            return response;
        }

        /// <summary>
        /// Keeps the first and last characters and puts one asterisk for each character in between,
        /// e.g. "cus_12345" gives "c*******5". Null or empty input returns an empty string, and so
        /// does any exception.
        /// </summary>
        public static string GetMaskedData(string data)
        {
            try
            {
                if (!String.IsNullOrEmpty(data))
                {
                    string maskedData = string.Empty;
                    // The loop runs Length-2 times. For a two-character value it runs zero times,
                    // so "ab" comes back as "ab".
                    for (int i = 0; i < (data.Length-2); i++)
                    {
                        maskedData += "*";
                    }
                    // data[^1] is C# index-from-end syntax for the last character.
                    return data.Substring(0, 1) + maskedData + data[^1];
                }
                else
                    return string.Empty;
            }
            catch 
            {
                return string.Empty;
            }
        }

    }
}
