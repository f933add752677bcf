/*
 * Runs each payment operation in a fixed order. For purchase, refund and void it first saves the
 * transaction's ids, currency and type through the store service. It then has the request handler
 * build the contract request, awaits the data-access call, and passes the reply to the response
 * handler. The last-transaction enquiry and both reports skip the save and pass the store service
 * to both handlers instead, so they work from what the last save left. Each method rethrows
 * EngineException unchanged and logs and wraps any other exception in an EFTException with the
 * Unknown code.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Plugin.Apex.Services;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Apex
{
    /// <summary>
    ///     Service class to make the calls to the Apex api, then process the response
    /// </summary>
    internal class EFTService
    {
        /// <summary>
        /// Set once in the constructor and never reassigned; a null store service or data-access
        /// layer fails inside the try block on first use and is wrapped like any other error.
        /// </summary>
        private readonly IDal _dal;
        private readonly IPluginLogger _pluginLogger;
        private readonly IStoreService _storeService;

        /// <summary>
        ///     Occurs when [progress update].
        /// </summary>
        public event EFTPublishProgress EftServiceProgressUpdate;

        internal EFTService(IDal dal, IPluginLogger pluginLogger, IStoreService storeService)
        {
            _dal = dal;
            _pluginLogger = pluginLogger;
            _storeService = storeService;
        }

        internal async Task<TransactionResponse> PurchaseAsync(
            PurchaseRequest purchaseRequest,
            IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            try
            {
                // The save comes before the request is built or sent, so the stored record names
                // this purchase even if the send or the reply handling later fails. A null
                // AmountBreakdown throws here, before anything is saved.
                var storeData = new StoreData
                {
                    RefTransactionId = purchaseRequest.TransactionId,
                    CurrencyCode = purchaseRequest.AmountBreakdown.CurrencyCode,
                    TransactionType = TransactionType.Purchase
                };
                _storeService.SaveTransactionData(storeData);

                // Create the auth request object
                var saleRequest = requestHandler.CreatePurchaseRequest(purchaseRequest);

                // Call the Send Request method to send the request
                var response = await _dal.PurchaseAsync(saleRequest);

                // Raised only after the reply has arrived and before it is processed; with no
                // subscribers nothing happens.
                PublishProgressUpdate("Processing purchase response");

                // Process response
                return responseHandler.ProcessPurchaseResponse(response, purchaseRequest);
            }
            catch (EngineException)
            {
                // EngineException is rethrown as is, so callers receive it unchanged; only other
                // exception types reach the wrapping catch below.
                throw;
            }
            catch (Exception exception)
            {
                // Logs the full exception text at FATAL, then passes the exception on as the inner
                // exception, so callers keep the cause while handling a single exception type.
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in Purchase: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", exception);
            }
        }

        internal async Task<TransactionResponse> RefundAsync(
            RefundRequest refundRequest,
            IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            try
            {
                // Follows the same order as purchase, but SaleTransactionId is never set, so the
                // saved record carries null for it in place of any earlier sale id.
                var storeData = new StoreData
                {
                    RefTransactionId = refundRequest.TransactionId,
                    CurrencyCode = refundRequest.AmountBreakdown.CurrencyCode,
                    TransactionType = TransactionType.Refund
                };
                _storeService.SaveTransactionData(storeData);

                // Create the refund request object
                var refundRequestObject = requestHandler.CreateRefundRequest(refundRequest);

                // Call the Send Request method to send the request
                var response = await _dal.RefundAsync(refundRequestObject);

                PublishProgressUpdate("Processing refund response");

                // Process response
                return responseHandler.ProcessRefundResponse(response, refundRequest);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in Refund: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", exception);
            }
        }

        internal async Task<TransactionResponse> VoidAsync(
            VoidRequest voidRequest,
            IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            try
            {
                // Void is the only operation that also records an original sale id, read from
                // OriginalIds; a null OriginalIds or AmountBreakdown throws while this object is
                // built, before anything is saved.
                var storeData = new StoreData
                {
                    RefTransactionId = voidRequest.TransactionId,
                    SaleTransactionId = voidRequest.OriginalIds.TransactionId,
                    CurrencyCode = voidRequest.AmountBreakdown.CurrencyCode,
                    TransactionType = TransactionType.Void
                };
                _storeService.SaveTransactionData(storeData);

                // Create the void request object
                var request = requestHandler.CreateVoidRequest(voidRequest);

                // Call the Send Request method to send the request
                var response = await _dal.VoidAsync(request);

                PublishProgressUpdate("Processing void response");

                // Process response
                return responseHandler.ProcessVoidResponse(response, voidRequest);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in Void: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not void the transaction",
                    exception);
            }
        }

        /// <summary>
        /// Saves nothing itself; the handlers receive the store service, whose state is the record
        /// written by the most recent purchase, refund or void.
        /// </summary>
        internal async Task<TransactionResponse> GetLastTransactionAsync(
            IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            try
            {
                // Create the get last transaction request object
                var request = requestHandler.CreateGetLastTransactionRequest(_storeService);

                // Call the Send Request method to send the request
                var response = await _dal.EnquiryAsync(request);

                // Process response
                return responseHandler.ProcessGetLastTransactionResponse(response, _storeService);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in GetLastTransaction: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not get last transaction",
                    exception);
            }
        }

        /// <summary>
        /// The Z report uses the settlement-with-totals call, while the X report below uses the
        /// summary report call; neither report saves transaction data or publishes progress.
        /// </summary>
        internal async Task<ReportResponse> ZReportAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            try
            {
                // Create the ZReport request object
                var request = requestHandler.CreateZReportRequest(_storeService);

                // Call the Send Request method to send the request
                var response = await _dal.SettlementWithTotalsAsync(request);

                // Process response
                return responseHandler.ProcessSettlementResponse(response, _storeService);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in ZReport: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete Z-report",
                    exception);
            }
        }

        internal async Task<ReportResponse> XReportAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            try
            {
                // Create the XReport request object
                var request = requestHandler.CreateXReportRequest(_storeService);

                // Call the Send Request method to send the request
                var response = await _dal.SummaryReportAsync(request);

                // Process response
                return responseHandler.ProcessAuditReportResponse(response, _storeService);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in XReport: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete X-report",
                    exception);
            }
        }

        /// <summary>
        /// The null-conditional invoke reads the event once, so raising it with no subscribers does
        /// nothing rather than throwing.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            EftServiceProgressUpdate?.Invoke(message);
        }
    }
}
