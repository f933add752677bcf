/*
 * Runs the plugin's EFT operations. Purchase, refund and void each record the transaction in the
 * store, build a request through the request handler, post it through the DAL and check the
 * immediate reply. They then poll for the final result and pass it to the response handler.
 * Last-transaction and single-transaction lookups query the service by stored or supplied numbers,
 * and X and Z reports post a report request. Progress text is raised through
 * EftServiceProgressUpdate. In the wrapped methods an EngineException passes through untouched,
 * while any other failure is logged and rethrown as an EFTException with code Unknown.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.PrisaRex.Requests;
using MelveDex.Plugin.PrisaRex.Responses;
using RestSharp;
using System;
using System.Threading.Tasks;
using Formatting = Newtonsoft.Json.Formatting;

namespace MelveDex.Plugin.PrisaRex.Services
{
    internal class EFTService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly IDAL _dal;

        /// <summary>
        /// Raised with short status text at each stage; PublishProgressUpdate uses a
        /// null-conditional invoke, so having no subscribers is fine.
        /// </summary>
        public event EFTPublishProgress EftServiceProgressUpdate;

        /// <summary>
        /// Handlers and the store are passed in on each call, so the logger and the DAL are the
        /// only state this service holds.
        /// </summary>
        internal EFTService(IPluginLogger pluginLogger, IDAL dal)
        {
            _pluginLogger = pluginLogger;
            _dal = dal;
        }

        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler, IStoreService storeService)
        {
            try
            {
                PublishProgressUpdate("Processing purchase request");

                // The caller's TransactionId becomes the merchant order number, which is used both
                // for storage and for the later query.
                var merchantOrderNumber = purchaseRequest.TransactionId;

                var storeData = new StoreData
                {
                    MerchantOrderNo = merchantOrderNumber,
                    TransactionType = TransactionType.Purchase
                };

                // Saved before any network call while TransNo is still empty, so the
                // last-transaction lookup can find this order by its merchant number even if the
                // post or the poll fails.
                storeService.SaveTransaction(storeData);

                var requestBody = await requestHandler.CreatePurchaseRequest(purchaseRequest);
                var restResponse = await _dal.PostTransactionRequestAsync(requestBody);

                var transactionPostResponse = responseHandler.ParseTransactionPostResponse(restResponse);

                PublishProgressUpdate("Data received");

                // A true result is treated as an error: HandleError builds the response from the
                // reply, the request body and the original request, and nothing is polled.
                if (responseHandler.ProcessTransactionRequestStatus(transactionPostResponse))
                {
                    return responseHandler.HandleError(transactionPostResponse, requestBody, purchaseRequest);
                }

                // The service-assigned TransNo is stored next to the merchant number and
                // overwrites the earlier record, so later queries can send both identifiers.
                var transactionNumber = transactionPostResponse.ParsedData.TransNo;

                storeData.TransNo = transactionNumber;
                storeService.SaveTransaction(storeData);

                var queryOrderRequestBody = await requestHandler.CreateQueryOrderRequest(transactionNumber, merchantOrderNumber, TransactionType.Purchase);
                // The query body is built once and handed to the DAL's poll together with the
                // transaction number and type.
                var queryOrderPostResponse = await _dal.PollTransactionResult(transactionNumber, TransactionType.Purchase, queryOrderRequestBody);

                PublishProgressUpdate("Processing purchase response");

                // The original purchaseRequest is passed along so the response handler has it when
                // it builds the final response.
                var transactionResponse = responseHandler.ProcessPollResults(queryOrderPostResponse, TransactionType.Purchase, purchaseRequest);
                return transactionResponse;
            }
            catch (EngineException)
            {
                // Rethrown with its stack intact and without logging, so the handler below does
                // not wrap it as an EFTException.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in purchase: {e}");

                // The original exception is kept as the inner exception, while the caller sees
                // code Unknown and this message.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        /// <summary>
        /// Follows the same sequence as PurchaseAsync but with Refund as the transaction type, and
        /// it also handles QR voids passed on by VoidAsync.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler, IStoreService storeService)
        {
            try
            {
                PublishProgressUpdate("Processing refund request");
                var merchantOrderNumber = refundRequest.TransactionId;

                var storeData = new StoreData
                {
                    MerchantOrderNo = merchantOrderNumber,
                    TransactionType = TransactionType.Refund
                };

                storeService.SaveTransaction(storeData);

                var requestBody = await requestHandler.CreateRefundRequest(refundRequest);
                var restResponse = await _dal.PostTransactionRequestAsync(requestBody);

                var transactionPostResponse = responseHandler.ParseTransactionPostResponse(restResponse);

                PublishProgressUpdate("Data received");

                if (responseHandler.ProcessTransactionRequestStatus(transactionPostResponse))
                {
                    return responseHandler.HandleError(transactionPostResponse, requestBody, refundRequest);
                }

                var transactionNumber = transactionPostResponse.ParsedData.TransNo;

                storeData.TransNo = transactionNumber;
                storeService.SaveTransaction(storeData);

                var queryOrderRequestBody = await requestHandler.CreateQueryOrderRequest(transactionNumber, merchantOrderNumber, TransactionType.Refund);
                var queryOrderPostResponse = await _dal.PollTransactionResult(transactionNumber, TransactionType.Refund, queryOrderRequestBody);

                PublishProgressUpdate("Processing refund response");

                var transactionResponse = responseHandler.ProcessPollResults(queryOrderPostResponse, TransactionType.Refund, refundRequest);
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in refund: {e}");

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler, IStoreService storeService)
        {
            try
            {
                PublishProgressUpdate("Processing void request");

                // QR tenders are not voided here. The void's fields are copied into a
                // RefundRequest and processed as a refund, so both the stored type and the polled
                // type become Refund rather than Void.
                if (voidRequest.TenderType == TenderType.QR)
                {
                    var refundRequest = new RefundRequest
                    {
                        AdditionalData = voidRequest.AdditionalData,
                        AmountBreakdown = voidRequest.AmountBreakdown,
                        ManualEntry = voidRequest.ManualEntry,
                        MerchantOrderId = voidRequest.MerchantOrderId,
                        OriginalIds = voidRequest.OriginalIds,
                        StaffId = voidRequest.StaffId,
                        TenderType = voidRequest.TenderType,
                        Token = voidRequest.Token,
                        TokenData = voidRequest.TokenData,
                        TransactionId = voidRequest.TransactionId
                    };

                    PublishProgressUpdate("Void is not supported for QR transactions, performing refund instead");

                    // Returns at once, skipping the void-specific store and request steps below.
                    return await RefundAsync(refundRequest, requestHandler, responseHandler, storeService);
                }

                var merchantOrderNumber = voidRequest.TransactionId;

                var storeData = new StoreData
                {
                    MerchantOrderNo = merchantOrderNumber,
                    TransactionType = TransactionType.Void
                };
                storeService.SaveTransaction(storeData);

                var requestBody = await requestHandler.CreateVoidRequest(voidRequest);
                var restResponse = await _dal.PostTransactionRequestAsync(requestBody);

                var transactionPostResponse = responseHandler.ParseTransactionPostResponse(restResponse);

                PublishProgressUpdate("Data received");

                if (responseHandler.ProcessTransactionRequestStatus(transactionPostResponse))
                {
                    return responseHandler.HandleError(transactionPostResponse, requestBody, voidRequest);
                }

                var transactionNumber = transactionPostResponse.ParsedData.TransNo;

                storeData.TransNo = transactionNumber;
                storeService.SaveTransaction(storeData);

                var queryOrderRequestBody = await requestHandler.CreateQueryOrderRequest(transactionNumber, merchantOrderNumber, TransactionType.Void);
                var queryOrderPostResponse = await _dal.PollTransactionResult(transactionNumber, TransactionType.Void, queryOrderRequestBody);

                PublishProgressUpdate("Processing void response");

                var transactionResponse = responseHandler.ProcessPollResults(queryOrderPostResponse, TransactionType.Void, voidRequest);
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in void: {e}");

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        /// <summary>
        /// Queries again the single transaction the store remembers. The store keeps only the
        /// latest save, so this reflects whichever purchase, refund or void last reached
        /// SaveTransaction, including one that failed before it got a TransNo.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler, IStoreService storeService)
        {
            try
            {
                var lastTransaction = storeService.GetLastTransaction();

                // Fails only when both identifiers are empty; a record that has just a merchant
                // number, as saved before the first post, is still queried.
                if (string.IsNullOrEmpty(lastTransaction.MerchantOrderNo) && string.IsNullOrEmpty(lastTransaction.TransNo))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "No last TransactionID found");

                    throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
                }

                var requestBody = await requestHandler.CreateQueryOrderRequest(lastTransaction.TransNo, lastTransaction.MerchantOrderNo, lastTransaction.TransactionType);
                // Sends one query instead of polling, and the parsed reply goes to
                // ProcessPollResults with a null original request.
                var pollPostResponse = await _dal.PostQueryOrderRequestAsync(requestBody, true, true);

                var queryOrderPostResponse = responseHandler.ParseQueryOrderPostResponse(pollPostResponse, true);

                var transactionResponse = responseHandler.ProcessPollResults(queryOrderPostResponse, lastTransaction.TransactionType, null);
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in GetLastTransaction: {e}");

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        /// <summary>
        /// Uses the same request builder and status check as XReportAsync. Only the progress text,
        /// the log text and the Z_Report label passed to ProcessReportResponse differ.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            try
            {
                PublishProgressUpdate("Processing Z report");

                var response = new ReportResponse();
                var requestBody = requestHandler.CreateReportRequest();
                var restResponse = await _dal.PostReportRequestAsync(requestBody);

                var reportPostResponse = responseHandler.ParseReportPostResponse(restResponse);

                // A true status result means failure: the parsed reply is logged and an
                // EFTException is thrown before any receipt is built.
                if (responseHandler.ProcessXReportRequestStatus(reportPostResponse))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"ZReport Error: {reportPostResponse}");

                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report");
                }

                PublishProgressUpdate("Data received");

                response.Receipt = responseHandler.ProcessReportResponse(reportPostResponse, "Z_Report");
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ZReport Error: " + e);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }

        public async Task<ReportResponse> XReportAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            try
            {
                PublishProgressUpdate("Processing X report");

                var response = new ReportResponse();
                var requestBody = requestHandler.CreateReportRequest();
                var restResponse = await _dal.PostReportRequestAsync(requestBody);

                var reportPostResponse = responseHandler.ParseReportPostResponse(restResponse);

                if (responseHandler.ProcessXReportRequestStatus(reportPostResponse))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"XReport Error: {reportPostResponse}");

                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report");
                }

                PublishProgressUpdate("Data received");

                response.Receipt = responseHandler.ProcessReportResponse(reportPostResponse, "X_Report");
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "XReport Error: " + e);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", e);
            }
        }

        /// <summary>
        /// Looks up a transaction of unknown type by querying it as Purchase, then Refund, then
        /// Void, and returns the first reply whose Code is "0". EFTTransactionId is sent as the
        /// transaction number and TransactionId as the merchant order number. Unlike the other
        /// methods, this one has no try/catch, so exceptions from the DAL or the parser reach the
        /// caller unwrapped.
        /// </summary>
        public async Task<TransactionResponse> GetTransaction(TransactionIdentification originalIds, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var orderedTransTypes = new[] { TransactionType.Purchase, TransactionType.Refund, TransactionType.Void };
            foreach (var transType in orderedTransTypes)
            {
                var requestBody = await requestHandler.CreateQueryOrderRequest(originalIds.EFTTransactionId, originalIds.TransactionId, transType);
                var pollPostResponse = await _dal.PostQueryOrderRequestAsync(requestBody, true, true);

                var queryOrderPostResponse = responseHandler.ParseQueryOrderPostResponse(pollPostResponse, true);

                if (queryOrderPostResponse.Code == "0") //Success
                {
                    var transactionResponse = responseHandler.ProcessPollResults(queryOrderPostResponse, transType, null);
                    return transactionResponse;
                }
            }

            // Reached only when all three queries returned a code other than "0".
            _pluginLogger.Log(LoggingLevel.ERROR, "No transaction found");

            throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Could not get the transaction");
        }

        private void PublishProgressUpdate(string message)
        {
            EftServiceProgressUpdate?.Invoke(message);
        }
    }
}
