/*
 * Runs each terminal operation in the same order: the supplied request handler builds the terminal
 * request, the data access layer sends it and awaits the reply, the store records the ids, and the
 * supplied response handler maps the reply. Purchase saves twice, first with an empty terminal
 * reference and then with the returned one. Refund and void save once, after the reply. The store
 * holds one pair, so every save replaces the last, and the last-transaction inquiry reads that
 * pair back.
 */
using System.Threading.Tasks;
using TelreVia.Models;
using TelreVia.Utilities;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Tellador.Services;

namespace MelveDex.Plugin.Tellador
{
    class EFTService
    {
        private readonly IDal _dal;
        /// <summary>
        /// Holds only the most recent POS id and terminal reference; SaveTransaction writes it and
        /// GetLastTransactionAsync reads it.
        /// </summary>
        private readonly IStoreService? _storeService;
        private readonly IPluginLogger _pluginLogger;
       

        internal EFTService(IDal dal, IPluginLogger pluginLogger, IStoreService storeService)
        {
            _dal = dal;
            _pluginLogger = pluginLogger;
            _storeService = storeService;
        }

        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // If this call throws, nothing below runs and the stored last transaction stays as it
            // was.
            await _dal.CheckConnection();
            TelladorRequest request = requestHandler.CreatePurchaseRequest(purchaseRequest);

            //save transaction
            SaveTransaction(null, purchaseRequest.TransactionId);

            // The save just before this stores the POS id with an empty reference. If the terminal
            // call throws, the store still points at this order, so a later last-transaction
            // inquiry can search by order id alone.
            PaymentResponseVm? response = await  _dal.StartPaymentAsync(request);
            
            //update store with teminal transaction Id
            SaveTransaction(response.body.telladorReference, purchaseRequest.TransactionId);
            
            // By now the empty reference saved before the call has been replaced by the terminal's
            // reference for this order.
            return responseHandler.ProcessPurchaseResponse(response, purchaseRequest);
        }
    

        internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {         
            TelladorRequest request = requestHandler.CreateRefundRequest(refundRequest);
            
            // Unlike purchase, nothing is stored before the terminal call, so a refund that throws
            // here leaves the previous transaction as the stored one.
            RefundResponseVm response =  await _dal.StartRefundAsync(request);
            
            //update store with latest transaction
            SaveTransaction(response.body.telladorReference, refundRequest.TransactionId);
           
            return responseHandler.ProcessRefundResponse(response, refundRequest);
        }
    

        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            TelladorRequest request = requestHandler.CreateVoidRequest(voidRequest);
            
            // As with refunds, the store changes only after the terminal has replied.
            VoidResponseVm response = await _dal.StartVoidAsync(request);
            
            //update store with latest transaction
            SaveTransaction(response.body.telladorReference, voidRequest.TransactionId);
           
            return responseHandler.ProcessVoidResponse(response, voidRequest);
        }
    

        internal async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var lastTransaction = _storeService.GetLastTransaction();

            // Throws only when both stored ids are empty. After a purchase whose terminal call
            // failed, the order id is set and the reference is empty, so the inquiry still goes
            // ahead.
            if (string.IsNullOrEmpty(lastTransaction.TransactionId) && string.IsNullOrEmpty(lastTransaction.OrderId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "No last transaction id found");
                throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
            }
                
            TelladorRequest request = requestHandler.CreateGetLastTransactionRequest(lastTransaction.TransactionId, lastTransaction.OrderId);
            
            var response = await _dal.PaymentInquiryAsync(request);
            
            // The stored pair is passed on, and the mapper takes the response ids from it rather
            // than from the reply.
            return responseHandler.ProcessPaymentInquiryResponse(response, lastTransaction);
        }




        /// <summary>
        /// Null arguments become empty strings, so saving a null reference clears any stored one.
        /// Callers pass the POS transaction id as orderId, and it is stored as OrderId; the
        /// terminal reference goes into TransactionId.
        /// </summary>
        internal void SaveTransaction(string telladorReferenceId, string orderId)
        {
            _storeService.SaveTransaction(new StoreData()
                {
                    OrderId = orderId ?? string.Empty, 
                    TransactionId = telladorReferenceId ?? string.Empty 
                });
        }

      

        /// <summary>
        /// Passes no stored data, so the mapper does not set the two id fields, and the store is
        /// not touched.
        /// </summary>
        internal async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification transactionIdentification, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            TelladorRequest request = requestHandler.CreateGetTransactionRequest(transactionIdentification);
            var response = await _dal.PaymentInquiryAsync(request);
            
            return responseHandler.ProcessPaymentInquiryResponse(response, null);
        }

        /// <summary>
        /// Returns the inquiry reply as the SDK's JSON instead of mapping it to a
        /// TransactionResponse.
        /// </summary>
        internal async Task<string> GetRawTransactionAsync(TransactionIdentification transactionIdentification, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // No mapping runs, so a reply the mapper would reject for a missing transaction type
            // is still returned as JSON.
            TelladorRequest request = requestHandler.CreateGetTransactionRequest(transactionIdentification);
            return (await _dal.PaymentInquiryAsync(request)).ToSerializeJson();
        }
    }
}
