/*
 * Runs card transactions against the terminal in two phases. A POST starts a purchase, refund or
 * void and returns a uti, which is saved to the store and then polled with GET until the final
 * transaction details come back and are mapped to a TransactionResponse. Request building and
 * response parsing go to the handlers passed into each call, while _dal carries out the network
 * exchange. GetLastTransactionAsync reuses only the polling phase with the stored uti, and
 * StartCancel issues a DELETE to the terminal.
 */
using MelveDex.Plugin.DNA.Responses;
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MelveDex.Plugin.DNA
{
	using Domain;
	using Domain.EFT;
	using RestSharp;
	using Services;

	internal class EFTService
	{
		private readonly IDal _dal;
		private readonly IPluginLogger _pluginLogger;
		private readonly IStoreService _storeService;
		private readonly ISettingsService _settingsService;

		internal EFTService(IDal dal, IPluginLogger pluginLogger, IStoreService storeService, ISettingsService settingsService)
		{
			_dal = dal;
			_pluginLogger = pluginLogger;
			_storeService = storeService;
			_settingsService = settingsService;
		}

		/// <summary>
		/// The start response's Uti is the key that links the POST to the later GET.
		/// ProcessRestResponse throws on 206 and on error statuses, so polling only follows an
		/// accepted start.
		/// </summary>
		internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
		{

			var request = requestHandler.CreatePurchaseRequest(purchaseRequest);
			var client = requestHandler.CreateRestClient();
			var startRequest = requestHandler.CreateRestRequest(request, Method.POST, null);
			var respReq = await _dal.SendAndReceiveAsync(client, startRequest);
			var startResponse = responseHandler.ProcessRestResponse(respReq);
			// Save last transaction
			if (startResponse != null)
			{
				// The id is stored before polling, so it stays available to
				// GetLastTransactionAsync even if the poll step throws. Each save replaces the
				// previous id.
				_storeService.SaveTransaction(new StoreData { TransactionId = startResponse.Uti });
			}
			var pollRequest = requestHandler.CreateRestRequest(null, Method.GET, startResponse.Uti);
			var response = await _dal.PollAndGetResponseAsync(client, pollRequest);
			// A null poll result becomes a response with ResultCode.Error rather than an
			// exception.
			return responseHandler.ProcessTransactionResponse(response, purchaseRequest, _settingsService);
		}

		/// <summary>
		/// Follows the same start, save and poll sequence as PurchaseAsync; only the request body
		/// differs.
		/// </summary>
		internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
		{

			var request = requestHandler.CreateRefundRequest(refundRequest);
			var client = requestHandler.CreateRestClient();
			var startRequest = requestHandler.CreateRestRequest(request, Method.POST, null);
			var respReq = await _dal.SendAndReceiveAsync(client, startRequest);
			var startResponse = responseHandler.ProcessRestResponse(respReq);
			// Save last transaction
			if (startResponse != null)
			{
				_storeService.SaveTransaction(new StoreData { TransactionId = startResponse.Uti });
			}
			var pollRequest = requestHandler.CreateRestRequest(null, Method.GET, startResponse.Uti);
			var response = await _dal.PollAndGetResponseAsync(client, pollRequest);
			return responseHandler.ProcessTransactionResponse(response, refundRequest, _settingsService);
		}

		/// <summary>
		/// Follows the same sequence again, with a REVERSAL body that names the original
		/// transaction.
		/// </summary>
		internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
		{
			var request = requestHandler.CreateVoidRequest(voidRequest);
			var client = requestHandler.CreateRestClient();
			var startRequest = requestHandler.CreateRestRequest(request, Method.POST, null);
			var respReq = await _dal.SendAndReceiveAsync(client, startRequest);
			var startResponse = responseHandler.ProcessRestResponse(respReq);
			// Save last transaction
			if (startResponse != null)
			{
				_storeService.SaveTransaction(new StoreData { TransactionId = startResponse.Uti });
			}
			var pollRequest = requestHandler.CreateRestRequest(null, Method.GET, startResponse.Uti);
			var response = await _dal.PollAndGetResponseAsync(client, pollRequest);
			return responseHandler.ProcessTransactionResponse(response, voidRequest, _settingsService);
		}

        internal async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
		{

			var lastTransaction = _storeService.GetLastTransaction();
			// An empty id means nothing has been saved yet, so the method logs and throws
			// EFTException instead of polling.
			if (string.IsNullOrEmpty(lastTransaction.TransactionId))
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "No last transaction id found");
				throw new EFTException(EFTException.EFTErrorCode.Unknown, "Transaction not found");
			}
			var client = requestHandler.CreateRestClient();
			var pollRequest = requestHandler.CreateRestRequest(null, Method.GET, lastTransaction.TransactionId);
			var response = await _dal.PollAndGetResponseAsync(client, pollRequest);
			// A blank BaseRequest is passed because the original request object is not kept, only
			// its uti.
			return responseHandler.ProcessTransactionResponse(response, new BaseRequest(), _settingsService);
		}

		internal void StartCancel(IRequestHandler requestHandler)
		{
			var client = requestHandler.CreateRestClient();
			// With a null uti, the URL carries tid and disablePrinting instead of a uti. The
			// result of the synchronous Execute is not inspected.
			var startRequest = requestHandler.CreateRestRequest(null, Method.DELETE, null);
			client.Execute(startRequest);
		}


	}
}
