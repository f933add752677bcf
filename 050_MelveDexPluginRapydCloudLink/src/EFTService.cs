/*
 * Runs card transactions against the cloud terminal service. Purchase, refund, void and pre-auth
 * each build a request carrying the device token from the store service, send it through the data
 * access layer, and return a handler-built error response unless the send was accepted. Once a
 * send is accepted, the poll id, the transaction type and, for purchase and pre-auth only, the
 * correlation id are saved to the store service. The result is then polled and mapped by
 * ProcessPollResults. GetLastTransactionAsync and CancelAsync take no transaction input and work
 * entirely from those saved values, so they rely on an earlier operation having stored them.
 * Progress strings go out through an event, and every public operation except FinalizePreAuthAsync
 * logs non-engine exceptions and wraps them in an EFTException.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RapydCloudLink.Responses;
using MelveDex.Plugin.RapydCloudLink.Services;
using Newtonsoft.Json;
using LoggingLevel = MelveDex.Domain.LoggingLevel;

namespace MelveDex.Plugin.RapydCloudLink;

internal class EFTService
{
    /// <summary>
    /// Performs every network call; this class only orders the calls and decides which handler
    /// method sees each reply.
    /// </summary>
    private readonly IDAL _dal;
    /// <summary>
    /// Subscribers get plain status strings, raised synchronously on whichever thread is running
    /// the operation at that point.
    /// </summary>
    public event EFTProgressUpdate EftServiceProgressUpdate;
    private readonly IPluginLogger _pluginLogger;

    public EFTService(IPluginLogger pluginLogger, IDAL dal)
    {
        _pluginLogger = pluginLogger;
        _dal = dal;
    }
    
    /// <summary>
    /// The order matters: token lookup, request creation, send, acceptance check, state saving,
    /// then polling. If the check fails, nothing is saved to the store service, so an earlier
    /// transaction's poll id stays current.
    /// </summary>
    public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler,
        IResponseHandler responseHandler, IStoreService storeService)
    {
        try
        {
            var deviceId = storeService.GetDeviceToken();
 
            PublishProgressUpdate("Processing purchase request");
            var saleRequest = requestHandler.CreatePurchaseRequest(purchaseRequest, deviceId);
            var intiateResponse = await _dal.SendSaleRequest(saleRequest);
            
            // CheckIfAccepted treats only HTTP 202 as acceptance. Any other status, including 200,
            // goes to the error path, which returns an Error response with Cancelled status
            // instead of throwing.
            if (!responseHandler.CheckIfAccepted(intiateResponse))
            {
                var intiateResult = responseHandler.ParseInitiateResponse(intiateResponse);
                // HandleError may also clear the stored device token when the reply detail reports
                // an unregistered device.
                return responseHandler.HandleError(saleRequest, purchaseRequest, intiateResult, storeService);
            }
            
            PublishProgressUpdate("Data received");
            // These ids are stored before the poll is awaited, so if polling throws they remain
            // available to GetLastTransactionAsync and CancelAsync for this same transaction.
            storeService.SavePollId(saleRequest.PollId);
            storeService.SaveCorrelationId(saleRequest.CorrelationId);
            storeService.SaveLastTransactionType(TransactionType.Purchase);
            // The query uses the same PollId that travelled in the sale request, linking the poll
            // to this sale.
            var queryOrder = requestHandler.CreateQueryObject(saleRequest.PollId);
            var queryResponse = await _dal.PollTransactionResult(queryOrder);
            PublishProgressUpdate("Processing purchase response");
            
            var purchaseResponse =
                responseHandler.ProcessPollResults(queryResponse, TransactionType.Purchase, purchaseRequest);
            return purchaseResponse;
        }
        catch (EngineException e)
        {
            throw;
        }
        catch (Exception e)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + e);
            // The original exception is kept as the inner exception, so its details survive the
            // wrap.
            throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
        }
    }
    /// <summary>
    /// Same sequence as PurchaseAsync, except that no correlation id is saved, so CancelAsync keeps
    /// using whatever id was stored last.
    /// </summary>
    public async Task<TransactionResponse> RefundAsync(RefundRequest lsRefundRequest, IRequestHandler requestHandler,
        IResponseHandler responseHandler, IStoreService storeService)
    {
        try
        {
            var deviceId = storeService.GetDeviceToken();
           
            PublishProgressUpdate("Processing purchase request");
            var refundRequest = requestHandler.CreateRefundRequest(lsRefundRequest, deviceId);
            var intiateResponse = await _dal.SendRefundRequest(refundRequest);

            if (!responseHandler.CheckIfAccepted(intiateResponse))
            {
                var intiateResult = responseHandler.ParseInitiateResponse(intiateResponse);
                return responseHandler.HandleError(refundRequest, lsRefundRequest, intiateResult, storeService);
            }
            
            PublishProgressUpdate("Data received");
            storeService.SavePollId(refundRequest.PollId);
            storeService.SaveLastTransactionType(TransactionType.Refund);
            var queryOrder = requestHandler.CreateQueryObject(refundRequest.PollId);
            var queryResponse = await _dal.PollTransactionResult(queryOrder);
            PublishProgressUpdate("Processing refund response");
            
            var refundResponse =
                responseHandler.ProcessPollResults(queryResponse, TransactionType.Refund, lsRefundRequest);
            return refundResponse;
        }
        catch (EngineException e)
        {
            throw;
        }
        catch (Exception e)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + e);
            throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
        }
    }
    /// <summary>
    /// Same sequence as RefundAsync, for voids; the caller's VoidRequest is handed on to the result
    /// mapping.
    /// </summary>
    public async Task<TransactionResponse> VoidAsync(VoidRequest lsVoidRequest, IRequestHandler requestHandler,
        IResponseHandler responseHandler, IStoreService storeService)
    {
        try
        {
            var deviceId = storeService.GetDeviceToken();

            PublishProgressUpdate("Processing void request");
            var voidRequest = requestHandler.CreateVoidRequest(lsVoidRequest, deviceId);
            var intiateResponse = await _dal.SendVoidRequest(voidRequest);

            if (!responseHandler.CheckIfAccepted(intiateResponse))
            {
                var intiateResult = responseHandler.ParseInitiateResponse(intiateResponse);
                return responseHandler.HandleError(voidRequest, lsVoidRequest, intiateResult, storeService);
            }
            
            PublishProgressUpdate("Data received");
            storeService.SavePollId(voidRequest.PollId);
            storeService.SaveLastTransactionType(TransactionType.Void);
            var queryOrder = requestHandler.CreateQueryObject(voidRequest.PollId);
            var queryResponse = await _dal.PollTransactionResult(queryOrder);
            PublishProgressUpdate("Processing void response");
           
            // Passing the original VoidRequest matters: for a SALE_VOIDED event,
            // ProcessPollResults replaces the card details and amounts with the ones on this
            // request.
            var voidResponse = responseHandler.ProcessPollResults(queryResponse, TransactionType.Void, lsVoidRequest); 
            return voidResponse;
        }
        catch(EngineException e)
        {
            throw;
        }
        catch (Exception e)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + e);
            throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
        }
    }
    /// <summary>
    /// Sends nothing new; it re-polls the stored poll id and labels the result with the stored
    /// transaction type.
    /// </summary>
    public async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler, IStoreService storeService)
    {
        try
        {
            PublishProgressUpdate("Getting last transaction");
            var pollId = storeService.GetPollId();
            var queryOrder = requestHandler.CreateQueryObject(pollId);
            var queryResponse = await _dal.PollTransactionResult(queryOrder);
            // An empty BaseRequest stands in for the request, so the response carries no caller
            // data, and TransactionId falls back to this object's value when the terminal gives no
            // retrieval reference number.
            var requestActionData = new BaseRequest();
            var transactionType = storeService.GetLastTransactionType();
            var getLastTransactionResponse = responseHandler.ProcessPollResults(queryResponse, transactionType, requestActionData);
            return getLastTransactionResponse;
        }
        catch (EngineException e)
        {
            throw;
        }
        catch (Exception e)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + e);
            throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
        }
    }
    /// <summary>
    /// Builds a cancel request from the device token, the stored correlation id and the stored
    /// transaction type. The reply from SendCancelRequest is not read, so success shows only as the
    /// absence of an exception.
    /// </summary>
    public async Task CancelAsync(IRequestHandler requestHandler, IResponseHandler responseHandler, IStoreService storeService)
    {
        try
        {
            var deviceId = storeService.GetDeviceToken();
            var corrId = storeService.GetCorrelationId() ?? string.Empty;
            var transactionType = storeService.GetLastTransactionType();
            var cancelRequest = requestHandler.CreateCancelRequest(deviceId, storeService.GetCorrelationId(), transactionType);
            
            PublishProgressUpdate("Canceling");
            await _dal.SendCancelRequest(cancelRequest);
        }
        catch(EngineException e)
        {
            throw;
        }
        catch (Exception e)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Error in Cancel: " + e);
            throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the transaction", e);
        }
    }
    /// <summary>
    /// Reuses the purchase request builder because a pre-auth carries the same fields.
    /// </summary>
    public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest lsPreAuthRequest,
        IRequestHandler requestHandler, IResponseHandler responseHandler, IStoreService storeService)
    {
        try
        {
            var deviceId = storeService.GetDeviceToken();

            PublishProgressUpdate("Processing pre-auth request");
            var preAuthRequest = requestHandler.CreatePurchaseRequest(lsPreAuthRequest, deviceId);
            // The type is overridden before sending, so both the request and any HandleError
            // response, which reads transactionRequest.TransactionType, report PreAuth rather than
            // Purchase.
            preAuthRequest.TransactionType = TransactionType.PreAuth;
            var intiateResponse = await _dal.SendPreAuthRequest(preAuthRequest);

            if (!responseHandler.CheckIfAccepted(intiateResponse))
            {
                var intiateResult = responseHandler.ParseInitiateResponse(intiateResponse);
                return responseHandler.HandleError(preAuthRequest, lsPreAuthRequest, intiateResult, storeService);
            }

            PublishProgressUpdate("Data received");
            storeService.SavePollId(preAuthRequest.PollId);
            storeService.SaveCorrelationId(preAuthRequest.CorrelationId);
            storeService.SaveLastTransactionType(TransactionType.PreAuth);
            var queryOrder = requestHandler.CreateQueryObject(preAuthRequest.PollId);
            var queryResponse = await _dal.PollTransactionResult(queryOrder);
            PublishProgressUpdate("Processing pre-auth response");

            return responseHandler.ProcessPollResults(queryResponse, TransactionType.PreAuth, lsPreAuthRequest);
        }
        catch (EngineException e)
        {
            throw;
        }
        catch (Exception e)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"Error in preauth: " + e);
            throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth", e);
        }
    }
    public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest,
        IRequestHandler requestHandler, IResponseHandler responseHandler)
    {
        return await Task.Run(() => new TransactionResponse());
    }
    
    /// <summary>
    /// The null-conditional invoke makes this a no-op when nobody has subscribed.
    /// </summary>
    private void PublishProgressUpdate(string message) => EftServiceProgressUpdate?.Invoke(message);
}
