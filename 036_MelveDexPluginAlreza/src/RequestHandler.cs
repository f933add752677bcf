/*
 * Turns domain EFT requests into Contracts.Request objects for the terminal. Purchases and refunds
 * send the total amount as text and an ECR number made from the digits of the transaction id.
 * Refunds also send the original retrieval reference and the original date reduced to ddMMyyyy. A
 * void is copied into a RefundRequest and built by the refund path, so the terminal receives it as
 * a refund operation. Last-transaction requests carry only their operation, and Z report requests
 * add the ZReport receipt type.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Alreza.Contracts;

namespace MelveDex.Plugin.Alreza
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

        public Contracts.Request CreatePurchaseRequest(PurchaseRequest purchaseRequest)
        {
            // Amount uses decimal.ToString() under the current culture, so its decimal separator
            // follows the machine's settings.
            return new Contracts.Request(Operation.Purchase)
            {
                //Request fields
                Amount = purchaseRequest.AmountBreakdown.TotalAmount.ToString(),
                EcrNumber = GetEcrNumber(purchaseRequest.TransactionId),
                TransactionType = TransactionType.Purchase
            };
        }

        public Contracts.Request CreateRefundRequest(RefundRequest request)
        {
            try
            {
                // An unparsable original date does not fail the refund; it is sent as an empty
                // string.
                var transactionDate = GetTransactionDate(request.OriginalIds.TransactionDateTime);

                return new Contracts.Request(Operation.Refund)
                {
                    //Request fields
                    Amount = request.AmountBreakdown.TotalAmount.ToString(),
                    EcrNumber = GetEcrNumber(request.TransactionId),
                    RrnNumber = request.OriginalIds.AdditionalId,
                    TransactionDate = transactionDate,
                    TransactionType = TransactionType.Refund
                };
            }
            catch (Exception x)
            {
                // Any failure here, such as a null OriginalIds or AmountBreakdown, is logged and
                // rethrown as an EFTException with UnableToProcessRequest, keeping the original as
                // the inner exception.
                _pluginLogger.Log(LoggingLevel.ERROR, "CreateRefundRequest() - Error creating refund request. See inner exception for details\r\n" + x.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Error creating refund request. See inner exception for details", x);
            }
        }

        public Contracts.Request CreateVoidRequest(VoidRequest request)
        {
            var refundRequest = new RefundRequest
            {
                AdditionalData = request.AdditionalData,
                AmountBreakdown = request.AmountBreakdown,
                ManualEntry = request.ManualEntry,
                MerchantOrderId = request.MerchantOrderId,
                OriginalIds = request.OriginalIds,
                StaffId = request.StaffId,
                TenderType = request.TenderType,
                Token = request.Token,
                TokenData = request.TokenData,
                TransactionId = request.TransactionId
            };

            // Reusing the refund builder means a void gets Operation.Refund and
            // TransactionType.Refund.
            return CreateRefundRequest(refundRequest);
        }

        public Contracts.Request CreateGetLastTransactionRequest()
        {
            return new Contracts.Request(Operation.GetLastTransaction);
        }

        public Contracts.Request CreateZReportRequest()
        {
            return new Contracts.Request(Operation.ZReport){ReceiptType = ReceiptType.ZReport};
        }

        private string GetTransactionDate(string dateTimeStr)
        {
            if (DateTime.TryParseExact(dateTimeStr,"yyyyMMddHHmms",CultureInfo.InvariantCulture, DateTimeStyles.None,out var transactionDateTime))
            {
                return transactionDateTime.ToString("ddMMyyyy");
            }

            // Logged at INFO only; the caller carries on with the empty date.
            _pluginLogger.Log(LoggingLevel.INFO, $"Date time string {dateTimeStr} could not be parsed to the format yyyyMMddHHmms.");
            return string.Empty;
        }

        private string GetEcrNumber(string transactionId)
        {
            var non_digits = new Regex("[^\\d]");
            // Non-digits are stripped and the rest is left-padded to 16, e.g. "TX-42-7" becomes
            // "0000000000000427"; more than 16 digits are kept whole, since PadLeft never
            // truncates.
            return non_digits.Replace(transactionId, "").PadLeft(16, '0');
        }
    }
}
