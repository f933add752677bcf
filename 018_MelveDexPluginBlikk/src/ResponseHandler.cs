/*
 * Turns the payment service's JSON replies into domain objects. Initiate and poll replies are
 * deserialized as an envelope, and its Data member is returned. A finished PaymentResponse is then
 * mapped into the host's TransactionResponse, with the status deciding both the result code and
 * the authorization status.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Blikk.COM.Responses;
using Newtonsoft.Json;
using RestSharp;
using System;

namespace MelveDex.Plugin.Blikk
{
    internal class ResponseHandler : IResponseHandler
    {
        IPluginLogger _pluginLogger;
        public ResponseHandler(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public PaymentId ProcessInitiatePaymentResponse(IRestResponse requestResponse)
        {
            // Returns only the Data member; any other fields of the envelope are dropped.
            return JsonConvert.DeserializeObject<ResponseData<PaymentId>>(requestResponse.Content).Data;
        }

        public PaymentResponse ProcessPollResponse(IRestResponse requestResponse)
        {
            return JsonConvert.DeserializeObject<ResponseData<PaymentResponse>>(requestResponse.Content).Data;
        }


        public TransactionResponse ProcessTransactionResponse(PaymentResponse paymentResponse, BaseRequest baseRequest)
        {
            // decimal.Parse uses the current culture and throws on a missing or malformed amount;
            // CreatedAt is turned into text and read as Unix seconds by GetDateTime.
            // TransactionType is always Purchase, whatever the request.
            var transactionResponse = new TransactionResponse(baseRequest)
            {
                ResultCode = GetResultCode(paymentResponse),
                AmountBreakdown =
                {
                    TotalAmount = decimal.Parse(paymentResponse.Amount),
                    CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(paymentResponse.Currency)
                },
                Ids = { 
                    EFTTransactionId = paymentResponse.Id,
                    AdditionalId = paymentResponse.SourceReferenceId,
                    TransactionDateTime = GetDateTime(paymentResponse.CreatedAt.ToString()) 
                },
                AuthorizationStatus = GetAuthStatus(paymentResponse), 
                EftMessage = paymentResponse.CancelMessage,
                TransactionType = TransactionType.Purchase, 
                VerificationMethod = EFTVerificationMethod.None,
            };
            return transactionResponse;
        }

        private ResultCode GetResultCode(PaymentResponse response)
        {
            // CANCELLED maps to Success here, and GetAuthStatus then marks it Cancelled, which
            // separates it from an approved payment; every other status, including PENDING and
            // REJECTED, is Error.
            switch (response.Status)
            {
                case "SUCCESS":
                case "CANCELLED":
                    return ResultCode.Success;
                default:
                    return ResultCode.Error;
            }
        }
        private AuthorizationStatus GetAuthStatus(PaymentResponse response)
        {
            switch (response.Status)
            {
                case "PENDING":
                    return AuthorizationStatus.Pending;
                case "REJECTED":
                    return AuthorizationStatus.Declined;
                case "SUCCESS":
                    return AuthorizationStatus.Approved;
                case "CANCELLED":
                    return AuthorizationStatus.Cancelled;
            }
            // Any status not listed, such as DRAFT or SCA_REQUIRED, maps to None.
            return AuthorizationStatus.None;
        }

        private string GetDateTime(string unixTimestampString)
        {
            long unixTimestamp;
            // Accepts whole seconds only: "86400" gives 1970-01-02 00:00:00 UTC, which is then
            // converted to the machine's local time zone and formatted. Text that is not a long,
            // such as a date string, is logged and throws.
            if (long.TryParse(unixTimestampString, out unixTimestamp))
            {
                DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime timestamp = origin.AddSeconds(unixTimestamp);

                timestamp = timestamp.ToLocalTime();

                string pattern = "yyyy-MM-dd HH:mm:ss";
                return timestamp.ToString(pattern);
            }
            _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetDateTime: " + unixTimestampString);
            throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Failed to parse unix timestamp string: " + unixTimestampString);
        }
    }
}
