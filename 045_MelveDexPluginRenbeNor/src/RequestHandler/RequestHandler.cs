// Builds the card service and service requests the terminal takes (only its interface was
// there): payment, refund, void (sent as a refund that names the original transaction, as the
// terminal voids by refunding), repeat of the last message, and the day-end reconciliation.
using System;
using System.Globalization;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RenbeNor.Contracts;
using MelveDex.Plugin.RenbeNor.PluginLogger;

namespace MelveDex.Plugin.RenbeNor.RequestHandler
{
    internal class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// The same constant fills both ApplicationSender and WorkstationID on card service
        /// requests. The day-end request carries only WorkstationID.
        /// </summary>
        internal const string ApplicationSender = "MelriVikPos";

        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        public CardServiceRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreatePurchaseRequest()");
            return CreateCardServiceRequest("CardPayment", purchaseRequest);
        }

        public CardServiceRequest CreateRefundRequest(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateRefundRequest()");
            return CreateCardServiceRequest("PaymentRefund", refundRequest);
        }

        public CardServiceRequest CreateVoidRequest(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateVoidRequest()");
            // Amounts are taken from the void request itself, and only OriginalTransaction sets
            // the request apart from a refund.
            var request = CreateCardServiceRequest("PaymentRefund", voidRequest);
            request.OriginalTransaction = new CardServiceRequest.OriginalTransactionContract
            {
                RequestId = voidRequest.OriginalIds?.EFTTransactionId ?? voidRequest.OriginalIds?.TransactionId,
                TimeStamp = voidRequest.OriginalIds?.TransactionDateTime,
            };
            return request;
        }

        public CardServiceRequest CreateGetLastTransactionRequest()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateGetLastTransactionRequest()");
            // Without TotalAmount, the amount element is not written at all.
            return new CardServiceRequest
            {
                ServiceRequestType = "RepeatLastMessage",
                RequestId = NewRequestId(),
                ApplicationSender = ApplicationSender,
                WorkstationId = ApplicationSender,
                PosData = NewPosData(),
            };
        }

        public ServiceRequest CreateZReportRequest()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateZReportRequest()");
            // This is a ServiceRequest, not a CardServiceRequest, so the Dal parses its answer as
            // a ServiceResponse.
            return new ServiceRequest
            {
                ServiceRequestType = "ReconciliationWithClosure",
                RequestId = NewRequestId(),
                WorkstationId = ApplicationSender,
                PosData = NewPosData(),
            };
        }

        /// <summary>
        /// The request id is the POS transaction id, so the terminal's answer carries it back; the
        /// amount goes in major units with two decimals, the cashback beside it.
        /// </summary>
        private CardServiceRequest CreateCardServiceRequest(string requestType, BaseRequest request)
        {
            // AmountBreakdown must be set; a null value throws here.
            var amounts = request.AmountBreakdown;
            return new CardServiceRequest
            {
                ServiceRequestType = requestType,
                RequestId = string.IsNullOrEmpty(request.TransactionId) ? NewRequestId() : request.TransactionId,
                ApplicationSender = ApplicationSender,
                WorkstationId = ApplicationSender,
                PosData = NewPosData(),
                TotalAmount = new CardServiceRequest.TotalAmountContract
                {
                    Currency = amounts.CurrencyCode.ToString(),
                    CashbackAmount = amounts.CashbackAmount > 0 ? amounts.CashbackAmount.ToString("0.00", CultureInfo.InvariantCulture) : null,
                    Value = amounts.TotalAmount.ToString("0.00", CultureInfo.InvariantCulture),
                },
            };
        }

        private static PosDataContract NewPosData()
        {
            // The timestamp uses local time with no offset, and the invariant culture keeps its
            // digits and separators fixed.
            return new PosDataContract { PosTimeStamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) };
        }

        private static string NewRequestId()
        {
            // The id is the count of 100-nanosecond UTC ticks as a decimal digit string, so ids
            // grow with the clock.
            return DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
        }
    }
}
