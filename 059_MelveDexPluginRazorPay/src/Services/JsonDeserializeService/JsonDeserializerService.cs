/*
 * Turns raw response bodies into typed Razor response objects with Newtonsoft and rejects bodies
 * that report an error before callers see them. Most methods share one pattern: deserialize, and
 * if ErrorCode is non-empty, log it at ERROR level and throw with "code: message" as the text. The
 * start-pay method throws an EAException for failing to reach the host through the terminal, while
 * the others throw an EFTException for an unexpected result. The report method adds null checks
 * down to the first response's payment mode list, which ReceiptParsingService then reads without
 * checks of its own. Cancel and status also hand their outcome back through an out flag.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RazorPay.Models.Responses;
using Newtonsoft.Json;
using System.Net.Http;

namespace MelveDex.Plugin.RazorPay.Services.JsonDeserializeService
{
    /// <summary>
    /// This service is responsible for deserializing the corresponding API output and checking it for errors.
    /// </summary>
    internal class JsonDeserializerService : IJsonDeserializerService
    {

        //Private Members

        private readonly IPluginLogger _pluginLogger;

        //Constructors

        /// <summary>
        /// Constructor with the plugin logger.
        /// </summary>
        /// <param name="pluginLogger"> logger used for errors and information </param>
        internal JsonDeserializerService(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public RazorStartPayResponse DeserializeRazorStartPayResponse(string responseBody)
        {
            
            // Newtonsoft ignores JSON keys that have no matching property, so extra fields pass
            // silently, while malformed JSON throws a JsonReaderException here before the error
            // check runs.
            RazorStartPayResponse response = JsonConvert.DeserializeObject<RazorStartPayResponse>(responseBody);
            // IsNullOrEmpty treats a missing errorCode and an empty one alike, e.g.
            // {"errorCode":""} is returned, while {"errorCode":"E1","errorMessage":"x"} is logged
            // and thrown with the text "E1: x".
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error: {response.ErrorCode}: {response.ErrorMessage}");
                // Start-pay alone throws EAException with CouldNotConnectWithHostThroughTerminal;
                // the other methods use EFTException, so a caller catching only EFTException
                // misses this one.
                throw new EAException(EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal, $"{response.ErrorCode}: {response.ErrorMessage}");
            }
            return response;
        }

        public RazorRefundResponse DeserializeRazorRefundResponse(string responseBody)
        {
            // Same error gate as start-pay, but failures become EFTException with
            // UnexpectedResultReceived; Success is not consulted, and the void, last-transaction
            // and receipt methods below follow this same shape.
            RazorRefundResponse response = JsonConvert.DeserializeObject<RazorRefundResponse>(responseBody);
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error: {response.ErrorCode}: {response.ErrorMessage}");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, $"{response.ErrorCode}: {response.ErrorMessage}");
            }
            return response;
        }
        public RazorVoidResponse DeserializeRazorVoidResponse(string responseBody)
        {
            RazorVoidResponse response = JsonConvert.DeserializeObject<RazorVoidResponse>(responseBody);
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error: {response.ErrorCode}: {response.ErrorMessage}");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, $"{response.ErrorCode}: {response.ErrorMessage}");
            }
            return response;
        }
        public RazorGetLastTransResponse DeserializeRazorGetLastTransResponse(string responseBody)
        {
            RazorGetLastTransResponse response = JsonConvert.DeserializeObject<RazorGetLastTransResponse>(responseBody);
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error: {response.ErrorCode}: {response.ErrorMessage}");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, $"{response.ErrorCode}: {response.ErrorMessage}");
            }
            return response;
        }
        public RazorReceiptResponse DeserializeRazorReceiptResponse(string responseBody)
        {
            RazorReceiptResponse response = JsonConvert.DeserializeObject<RazorReceiptResponse>(responseBody);
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error: {response.ErrorCode}: {response.ErrorMessage}");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, $"{response.ErrorCode}: {response.ErrorMessage}");
            }
            return response;
        }
        public RazorReportResponse DeserializeRazorReportResponse(string responseBody)
        {
            RazorReportResponse response = JsonConvert.DeserializeObject<RazorReportResponse>(responseBody);
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error: {response.ErrorCode}: {response.ErrorMessage}");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, $"{response.ErrorCode}: {response.ErrorMessage}");
            }
            // These checks run outermost first so each later dereference is guarded, and they
            // cover exactly the path ParseReportReceipt walks without checks of its own.
            if (response.Data == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error: Data is null");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "Data is null");
            }
            if (response.Data.Response == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error: Response is null");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "Response is null");
            }
            // Only the first response entry is validated, the same one the report parser reads.
            if (response.Data.Response[0].TxnShiftSummary == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error: TxnShiftSummary is null");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "TxnShiftSummary is null");
            }
            if (response.Data.Response[0].TxnShiftSummary.PaymentModeSummaryList == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error: PaymentModeSummaryList is null");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "PaymentModeSummaryList is null");
            }
            return response;
        }
        /// <summary>
        /// Never looks at ErrorCode and never throws for a refused cancel: the out flag simply
        /// mirrors Success, and only the successful case is logged, at TRACE level.
        /// </summary>
        public RazorCancelResponse DeserializeRazorCancelResponse(string responseBody, out bool transactionCanBeCanceled)
        {
            RazorCancelResponse response = JsonConvert.DeserializeObject<RazorCancelResponse>(responseBody);
            if (response.Success)
            {
                transactionCanBeCanceled = true;
                _pluginLogger.Log(LoggingLevel.TRACE, "Transaction Cancelled");
            }
            else
            {
                transactionCanBeCanceled = false;
            }
            return response;
        }
        public RazorStatusResponse DeserializeRazorStatusResponse(string responseBody, out bool transactionCompleted)
        {
            // Unlike cancel, a non-empty ErrorCode here still throws before the completion flag is
            // worked out.
            RazorStatusResponse response = JsonConvert.DeserializeObject<RazorStatusResponse>(responseBody);
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error: {response.ErrorCode}: {response.ErrorMessage}");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, $"{response.ErrorCode}: {response.ErrorMessage}");
            }
            transactionCompleted = false;
            // Matching is exact and case-sensitive; a null or unknown MessageCode falls to default
            // and reports not completed.
            switch (response.MessageCode)
            {
                // Completed covers both a finished transaction and the three cancel codes, so the
                // flag alone does not separate success from cancellation; MessageCode has to be
                // read for that.
                case "P2P_DEVICE_TXN_DONE":
                case "P2P_DEVICE_CANCELED":
                case "P2P_DEVICE_CANCELED_FROM_EXTERNAL_SYSTEM":
                case "P2P_STATUS_IN_CANCELED_FROM_EXTERNAL_SYSTEM":
                    transactionCompleted = true;
                    break;
                default:
                    transactionCompleted = false;
                    break;
            }
            return response;
        }
    }
}
