/*
 * Turns domain purchase, refund and void requests into the terminal's JSON TransactionRequest, and
 * builds the RestSharp client and requests that carry them. Amounts are converted from decimal
 * currency units to integer minor units. Every client and request is built from current settings
 * after CheckSettings confirms that the serial number and IP address are present.
 */
using MelveDex.Plugin.DNA.Requests;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;

namespace MelveDex.Plugin.DNA
{
	using Domain;
	using Domain.EFT;
	using Domain.ExternalAccessoryManagement;


	internal class RequestHandler : IRequestHandler
	{
		private readonly Domain.ISettingsService _settingsService;
		private readonly IPluginLogger _pluginLogger;
		private readonly IValidation _validation;

		public RequestHandler(Domain.ISettingsService settingsService, IPluginLogger pluginLogger, IValidation validation)
		{
			_settingsService = settingsService;
			_pluginLogger = pluginLogger;
			_validation = validation;
		}

		public TransactionRequest CreatePurchaseRequest(PurchaseRequest request)
		{
			_validation.ValidateAmount(request.AmountBreakdown);
			// Amounts are scaled by 100 and truncated by decimal.ToInt32, so 12.345 becomes 1234.
			// MOTO tenders are sent as CNPSALE and every other tender as SALE.
			var pRequest = new TransactionRequest
			{
				TransType = request.TenderType == TenderType.MOTO ? "CNPSALE" : "SALE",
				AmountTrans = decimal.ToInt32(request.AmountBreakdown.TotalAmount * 100),
				Reference = request.TransactionId,
				AmountGratuity = decimal.ToInt32(request.AmountBreakdown.TipAmount * 100),
				AmountCashback = decimal.ToInt32(request.AmountBreakdown.CashbackAmount * 100),
				EnableTipPrompt = request.AskGratuity
			};

			return pRequest;
		}

		public TransactionRequest CreateRefundRequest(RefundRequest request)
		{
			_validation.ValidateAmount(request.AmountBreakdown);
			// Refunds carry only the total; tip and cashback from the breakdown are not sent.
			var requestAmount = decimal.ToInt32(request.AmountBreakdown.TotalAmount * 100);
			return new TransactionRequest 
			{ 
				TransType = "REFUND",
				AmountTrans = requestAmount,
				Reference = request.TransactionId
			};
		}

		// A void is the terminal's REVERSAL of the original transaction, named by its uti and reference.
		public TransactionRequest CreateVoidRequest(VoidRequest request)
		{
			return new TransactionRequest
			{
				TransType = "REVERSAL",
				AmountTrans = decimal.ToInt32(request.AmountBreakdown.TotalAmount * 100),
				Reference = request.OriginalIds.TransactionId,
				Uti = request.OriginalIds.EFTTransactionId
			};
		}

		public object CreateGetLastTransactionRequest() => string.Empty;

		/// <summary>
		/// The base URL comes from Transaction.Client, so a settings change takes effect on the
		/// next client created.
		/// </summary>
		public RestSharp.IRestClient CreateRestClient()
		{
			_validation.CheckSettings(_settingsService, _pluginLogger);
			var cfg = new Transaction(_settingsService);
			var client = new RestClient(cfg.Client); // https://{IP}:{PORT} 
			client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
			{
				return true;
			};
			return client;
		}


		public RestRequest CreateRestRequest(TransactionRequest request, RestSharp.Method method, string uti)
		{
			_validation.CheckSettings(_settingsService, _pluginLogger);
			var transactionSettings = new Transaction(_settingsService);
			// Transaction.Poll picks the path: with a uti it targets that transaction, otherwise
			// it targets the terminal id for starting or cancelling.
			var restRequest = new RestRequest(transactionSettings.Poll(uti), method);
			restRequest.AddHeader("Authorization", $"{transactionSettings.Authorization}");
			restRequest.AddHeader("Content-Type", "application/json");
			if (request != null)
			{
				// Properties left null are omitted from the JSON body.
				restRequest.AddJsonBody(JsonConvert.SerializeObject(request, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
			}
			return restRequest;
		}
	}
}
