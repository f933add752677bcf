/*
 * Turns the payment service's REST replies into domain results. The customer and card-token
 * parsers reject any non-OK HTTP status, then deserialize, turning a parse failure into an
 * unknown-code EFT error. The checkout and refund parsers skip the HTTP check and decide from the
 * status object inside the body. Payment-method results are assembled from an already processed
 * checkout response plus the original request.
 */
using MelveDex.Domain;
using MelveDex.Domain.ECOM;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Rapyd.JsonResponses;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using Status = MelveDex.Domain.ECOM.Status;
using CheckoutResponse = MelveDex.Domain.ECOM.CheckoutResponse;
using RefundResponse = MelveDex.Domain.ECOM.RefundResponse;
using RefundRequest = MelveDex.Domain.ECOM.RefundRequest;

namespace MelveDex.Plugin.Rapyd 
{
    internal class ResponseHandler
    {
        private readonly PluginLogger _pluginLogger;

        public ResponseHandler(PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public CustomerResponse ProcessCustomerResponse(IRestResponse response)
        {
            // This throws before parsing, so an error body is reported only through the logged
            // status and error message.
            HandleHttpResponse(response);
            try {
                return JsonConvert.DeserializeObject<CustomerResponse>(response.Content);
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse response from Create Customer, e: " + e);
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse response from Create Customer, Response.Content: " + response.Content);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Unable to parse response from Create Customer");
            }
        }

        public CustomerTokenResponse ProcessCustomerTokenResponse(IRestResponse response)
        {
            HandleHttpResponse(response);
            try {
                return JsonConvert.DeserializeObject<CustomerTokenResponse>(response.Content);
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse response from Create Card Token, e: " + e);
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse response from Create Card Token, Response.Content: " + response.Content);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Unable to parse response from Create Customer");
            }
        }

        public PaymentMethodResponse ProcessPaymentMethodResponse(CheckoutResponse webhookResponse, PaymentMethodRequest paymentMethodRequest)
        {
            // The customer id comes from the original request, while name, card, status and
            // message come from the checkout result. The provider customer id is left empty.
            var paymentMethodResponse = new PaymentMethodResponse();
            paymentMethodResponse.Customer = new Customer();

            paymentMethodResponse.Customer.PSPCustomerID = string.Empty;
            paymentMethodResponse.Customer.Id = paymentMethodRequest.Customer.Id;
            paymentMethodResponse.Customer.Name = webhookResponse.Customer.Name;
            paymentMethodResponse.Card = webhookResponse.Card;
            paymentMethodResponse.Status = webhookResponse.Status;
            paymentMethodResponse.Message = webhookResponse.Message;

            return paymentMethodResponse;
        }

        public CheckoutResponse ProcessCheckoutResponse(IRestResponse response, CheckoutRequest checkoutRequest)
        {
            // The HTTP status is not checked here; the outcome is read from the body's status
            // object.
            var res = JsonConvert.DeserializeObject<JsonResponses.CheckoutResponse>(response.Content);
            
            var checkoutResponse = new CheckoutResponse();

            // An ERROR body yields an Error result with the requested amount and the service's
            // message, and no card, customer or transaction filled in.
            if (res.Status.Status == "ERROR") {
                return new CheckoutResponse() { Payment = { Amount = checkoutRequest.Amount }, Status = Status.Error, Message = res.Status.Message };
            }

            checkoutResponse.Payment.Amount = checkoutRequest.Amount;            
            // The expiry is month, slash, year as returned. The masked number is twelve asterisks
            // plus the last four digits, so 1234 gives ************1234.
            checkoutResponse.Card = new Card() { 
                CardToken = res.Data.PaymentMethodData.Id, 
                CardExpiryDate = res.Data.PaymentMethodData.ExpirationMonth + "/" + res.Data.PaymentMethodData.ExpirationYear, 
                MaskedCardNumber = "************" + res.Data.PaymentMethodData.Last4, 
                CardIssuer = res.Data.PaymentMethodData.Type 
            };
            checkoutResponse.Customer.PSPCustomerID = string.Empty;
            checkoutResponse.Customer.Name = res.Data.PaymentMethodData.Name;
            // The customer id is taken from the request rather than the reply.
            checkoutResponse.Customer.Id = checkoutRequest.Customer.Id;
            checkoutResponse.Payment.TransactionID = res.Data.Id;
            // Non-error statuses go through GetStatus, so a SUCCESS body gives Success.
            checkoutResponse.Status = GetStatus(res.Status.Status);
            // The reply's currency string is resolved through the shared currency service.
            checkoutResponse.Payment.CurrencyCode = Core.CurrencyCodeService.Instance.GetCurrencyCode(res.Data.CurrencyCode);

            return checkoutResponse;
        }

        public RefundResponse ProcessRefundResponse(IRestResponse response, RefundRequest refundRequest)
        {
            var res = JsonConvert.DeserializeObject<JsonResponses.RefundResponse>(response.Content);

            var refundResponse = new RefundResponse();

            if (res.Status.Status == "ERROR") {
                return new RefundResponse() { Payment = { Amount = refundRequest.Payment.Amount }, Status = Status.Error, Message = res.Status.Message };
            }

            // Unlike checkout, the refunded amount comes from the reply cast to decimal. The
            // request's amount is used only in the error case.
            refundResponse.Payment.Amount = (decimal) res.Data.Amount;                            
            refundResponse.Status = GetStatus(res.Status.Status);
            refundResponse.Payment.TransactionID = res.Data.Id;
            refundResponse.Payment.CurrencyCode = Core.CurrencyCodeService.Instance.GetCurrencyCode(res.Data.Currency);

            return refundResponse;
        }

        /// <summary>
        /// The match is exact and case-sensitive. Anything else, including null or lower-case
        /// values, maps to Unknown.
        /// </summary>
        private Status GetStatus(string status)
        {
            switch (status)
            {
                case "ERROR": return Status.Error;
                case "SUCCESS": return Status.Success;
                case "CANCELLED": return Status.Cancelled;
                default: return Status.Unknown;
            }
        }

        private void HandleHttpResponse(IRestResponse response)
        {
            // Only 200 OK passes. Any other code, including other 2xx codes or 0 when no response
            // arrived, is logged with the client's error message and then throws a connection
            // error.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "StatusCode is not OK, it is: " + response.StatusCode.ToString() + " Message: " + response.ErrorMessage);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Unable to connect to Rapyd Service");
            }
        }
    }
}
