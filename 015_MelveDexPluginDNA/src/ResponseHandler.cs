/*
 * Interprets the terminal's HTTP replies. ProcessRestResponse checks the status of a start request
 * and deserializes its uti, while ProcessTransactionResponse maps polled TransactionDetails into
 * the domain TransactionResponse, including amounts, card data, receipts and status flags.
 * Non-success status codes are logged and turned into EAException, with HandleResponseError
 * supplying specific messages for a few known codes. The private helpers collapse the terminal's
 * boolean flags and type strings into domain enums.
 */
using MelveDex.Plugin.DNA.Responses;
using Newtonsoft.Json;

namespace MelveDex.Plugin.DNA
{
    using Core;
	using Domain;
	using Domain.EFT;
	using Domain.ExternalAccessoryManagement;
    using RestSharp;
    using System;
    using System.Net;
    using TransactionDetails = MelveDex.Plugin.DNA.Responses.TransactionDetails;

	internal class ResponseHandler : IResponseHandler
	{
		private readonly IPluginLogger _pluginLogger;

		public ResponseHandler(IPluginLogger pluginLogger) => _pluginLogger = pluginLogger;

		public TransactionResponse ProcessTransactionResponse(TransactionDetails response, BaseRequest lsRequest, ISettingsService settingsService)
		{
			// Create the transaction response
			var lsResponse = new TransactionResponse(lsRequest);

			// Attach send error to the response and exit if no response is received
			if (response == null)
			{
				lsResponse.ResultCode = ResultCode.Error;
				return lsResponse;
			}

			lsResponse.Ids.TransactionDateTime = response.TransDateTime;
			lsResponse.Ids.AuthCode = response.AuthorisationCode;
			lsResponse.Ids.EFTTransactionId = response.Uti;

			// Card
			lsResponse.CardDetails.CardNumber = response.CardPan;
			lsResponse.CardDetails.CardExpiryDate = response.CardExpiryDate;
			lsResponse.CardDetails.CardIssuer = response.CardScheme;

			// Terminal amounts are integer minor units, so 1234 becomes 12.34m.
			lsResponse.AmountBreakdown.TotalAmount = Convert.ToDecimal(response.AmountTrans) / 100.0m;
			lsResponse.AmountBreakdown.CashbackAmount = Convert.ToDecimal(response.AmountCashback) / 100.0m;
			lsResponse.AmountBreakdown.TipAmount = Convert.ToDecimal(response.AmountGratuity) / 100.0m;
			// CurrencyCode defaults to empty, but a JSON null can still set it to null, hence the
			// fallback.
			lsResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.CurrencyCode ?? string.Empty);

			IReceiptHandler receiptHandler = new ReceiptHandler();
			// Both receipts use the same ReceiptLineWidth setting, which is read on each call.
			lsResponse.CustomerReceipt = receiptHandler.GetReceipt(response, ReceiptType.Customer, settingsService.GetValueInt(SettingType.ReceiptLineWidth));
			lsResponse.MerchantReceipt = receiptHandler.GetReceipt(response, ReceiptType.Merchant, settingsService.GetValueInt(SettingType.ReceiptLineWidth));

			_pluginLogger.Log(LoggingLevel.INFO, "\n" + lsResponse.CustomerReceipt.GetReceiptText());
			_pluginLogger.Log(LoggingLevel.INFO, "\n" + lsResponse.MerchantReceipt.GetReceiptText());

			// Authorization status
			lsResponse.AuthorizationStatus = GetAuthStatus(response.TransApproved, response.TransCancelled);

			// Verification method
			lsResponse.VerificationMethod = GetVerificationMethod(response.CvmSigRequired, response.CvmPinVerified);

			// Transaction type
			lsResponse.TransactionType = GetTransType(response.TransType);

			return lsResponse;
		}

		/// <summary>
		/// Builds a response from the request alone; the response argument is not read, and the
		/// same holds for ProcessGetLastTransactionResponse below.
		/// </summary>
		public TransactionResponse ProcessVoidResponse(object response, VoidRequest voidRequest) => new TransactionResponse(voidRequest);

		public TransactionResponse ProcessGetLastTransactionResponse(object response) => new TransactionResponse();

		public Responses.StartTransaction ProcessRestResponse(IRestResponse restResponse)
		{
			switch (restResponse.StatusCode)
			{
				case HttpStatusCode.OK:
				case HttpStatusCode.Accepted:
					_pluginLogger.Log(LoggingLevel.INFO, "Response from StartTransaction: " + restResponse.StatusDescription);
					// Both 200 and 202 are treated as a started transaction, and the body is
					// expected to hold the uti.
					return JsonConvert.DeserializeObject<Responses.StartTransaction>(restResponse.Content);
				// A 206 status means the terminal is still busy with another transaction.
				case HttpStatusCode.PartialContent:
					_pluginLogger.Log(LoggingLevel.ERROR, restResponse.StatusDescription + " - a new transaction cannot be started until the current one completes.");
					throw new EAException(EAException.EAErrorCode.Unknown, "A new transaction cannot be started until the current one completes.");
				default:
					// Throws for 400, 403, 404 and 408. Any other status returns here and falls
					// through to a generic exception carrying RestSharp's ErrorMessage.
					HandleResponseError(restResponse.StatusCode, _pluginLogger);
					_pluginLogger.Log(LoggingLevel.ERROR, restResponse.ErrorMessage);
					throw new EAException(EAException.EAErrorCode.Unknown, restResponse.ErrorMessage);
			}
		}

		/// <summary>
		/// Returns normally only for codes it does not list, leaving the caller to raise its own
		/// error.
		/// </summary>
		public static void HandleResponseError(HttpStatusCode statusCode, IPluginLogger pluginLogger)
		{
			switch (statusCode)
			{
				case HttpStatusCode.BadRequest:
					pluginLogger.Log(LoggingLevel.ERROR, "Bad input parameter");
					throw new EAException(EAException.EAErrorCode.Unknown, "Bad input parameter");
				case HttpStatusCode.Forbidden:
					pluginLogger.Log(LoggingLevel.ERROR, "Not Authorised");
					throw new EAException(EAException.EAErrorCode.Unknown, "Not Authorised");
				case HttpStatusCode.NotFound:
					pluginLogger.Log(LoggingLevel.ERROR, "Transaction response not found or not available");
					throw new EAException(EAException.EAErrorCode.Unknown, "Transaction response not found or not available");
				case HttpStatusCode.RequestTimeout:
					pluginLogger.Log(LoggingLevel.ERROR, "Request Timeout");
					throw new EAException(EAException.EAErrorCode.Unknown, "Request Timeout");
				default:
					break;
			}
		}

		/// <summary>
		/// Cancelled wins over approved: cancelled=true with approved=true gives Cancelled, and
		/// neither flag gives Declined.
		/// </summary>
		private static AuthorizationStatus GetAuthStatus(bool approved, bool canceled)
		{
			return canceled ? AuthorizationStatus.Cancelled : (approved ? AuthorizationStatus.Approved : AuthorizationStatus.Declined);
		}

		private static EFTVerificationMethod GetVerificationMethod(bool signature, bool pin)
		{
			// Signature and PIN together give OnlinePINAndSignature. Either one alone gives its
			// own value, and neither gives None.
			return (signature && pin) ? EFTVerificationMethod.OnlinePINAndSignature : (signature ? EFTVerificationMethod.Signature : (pin ? EFTVerificationMethod.OnlinePIN : EFTVerificationMethod.None));
		}

		private static TransactionType GetTransType(string transType)
		{
			// SALE and CARD_NOT_PRESENT both count as purchases; any unlisted or empty string maps
			// to Unknown.
			switch (transType)
			{
				case "SALE":
				case "CARD_NOT_PRESENT":
					return TransactionType.Purchase;
				case "REFUND":
					return TransactionType.Refund;
				case "AUTHORISATION_ONLY":
					return TransactionType.PreAuth;
				case "REVERSAL":
					return TransactionType.Void;
				case "SETTLEMENT_ONLY":
					return TransactionType.FinalizePreAuth;
				default:
					return TransactionType.Unknown;
			}
		}
	}
}
