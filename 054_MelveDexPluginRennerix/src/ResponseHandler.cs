/*
 * Converts payment-service objects (purchase, refund and list results) into the host's
 * TransactionResponse. Status, transaction type and verification strings become host enums through
 * private switch maps. The caller says whether the HTTP call succeeded, and that flag becomes the
 * ResultCode. EngineException passes through untouched, while other mapping failures are logged
 * and rethrown as EFTException with UnableToProcessRequest. UpdateConnectionStatus feeds raw HTTP
 * results into the owning EAManagement's connection status, and ReturnInvalidTokenResponse builds
 * the prompt that asks the user to confirm authentication through a link.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using RestSharp;

namespace MelveDex.Plugin.Rennerix
{
	internal class ResponseHandler
	{
		private readonly PluginLogger _pluginLogger;
		/// <summary>
		/// Used only to push connection status changes back to the plugin instance.
		/// </summary>
		private readonly EAManagement _eam;

		public ResponseHandler(EAManagement eam)
		{
			_pluginLogger = eam.PluginLogger;
			_eam = eam;
		}

		public static TransactionResponse ProcessTransactionResponse(string response)
		{
			return new TransactionResponse();
		}

		/// <summary>
		/// Maps a single purchase result; with no baseRequest the response starts blank instead of
		/// being seeded from the request. Amount, currency, tip and the timestamp are copied only
		/// when requested_amount is present, so a body without it also leaves TransactionDateTime
		/// unset. Verification needs both metadata and payment_method_details, and card fields
		/// additionally need the card object.
		/// </summary>
		public TransactionResponse ProcessResponse(PurchaseDetails details, BaseRequest baseRequest, bool httpStatus)
		{
			try
			{
				var response = baseRequest == null 
					? new TransactionResponse() 
					: new TransactionResponse(baseRequest);

				response.EftMessage = details.Description;

				if (details.RequestedAmount != null)
				{
					response.AmountBreakdown.TotalAmount = details.RequestedAmount.Amount;
					response.AmountBreakdown.CurrencyCode =
						CurrencyCodeService.Instance.GetCurrencyCode(details.RequestedAmount.Currency);
					response.AmountBreakdown.TipAmount = details.RequestedAmount.Tip;
					response.Ids.TransactionDateTime = details.createdAt.ToString();
				}

				response.Ids.EFTTransactionId = details.GatewayPaymentID;
				if (details.Metadata != null && details.Metadata.PaymentMethodDetails != null)
				{
					response.VerificationMethod = GetVerificationMethod(details.Metadata.PaymentMethodDetails.VerificationMethod);
					if (details.Metadata.PaymentMethodDetails.Card != null)
					{
						// Masked as BIN, six asterisks, then the last four; for example, Bin
						// "123456" and Last4 "7890" give "123456******7890".
						response.CardDetails.CardNumber = GetMaskedCardNumber(details.Metadata.PaymentMethodDetails);
						response.CardDetails.CardIssuer = details.Metadata.PaymentMethodDetails.Card.Brand;
						response.Ids.AuthCode = details.Metadata.PaymentMethodDetails.AuthorisationCode;
					}
				}

				response.TransactionType = GetTransactionType(details.TransactionType);
				response.AuthorizationStatus = GetAuthStatus(details.Status);
				response.ResultCode = GetResultCode(httpStatus);

				return response;
			}
			catch (EngineException)
			{
				// EngineException is rethrown unchanged so host errors are not rewrapped; any
				// other exception is treated as an unparseable response.
				throw;
			}
			catch (Exception e)
			{
				_pluginLogger.Log(LoggingLevel.FATAL, "Received unknown response from the device, got:\n" + details.Description + "\n " + details.ToString());

				throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not parse the request", e);
			}
		}

		/// <summary>
		/// Maps a refund result. Unlike ProcessResponse, it always seeds the response from
		/// baseRequest and fixes the type to Refund whatever the body says. The refund's own id
		/// becomes AdditionalId, and status_reason is exposed as a single "Status Reason"
		/// AdditionalData entry. CreatedAt is copied whether or not amounts are present.
		/// </summary>
		public TransactionResponse ProcessRefundResponse(RefundDetails details, BaseRequest baseRequest, bool httpStatus)
		{
			try
			{
				var response = new TransactionResponse(baseRequest);

				response.EftMessage = details.Description;

				if (details.Amounts != null)
				{
					response.AmountBreakdown.TotalAmount = details.Amounts.TotalAmount;
					response.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(details.Amounts.Currency);
				}
				response.Ids.EFTTransactionId = details.GatewayPaymentId;
				response.Ids.TransactionDateTime = details.CreatedAt;
				response.Ids.AdditionalId = details.Id;
				response.AuthorizationStatus = GetAuthStatus(details.Status);
				response.AdditionalData = new List<AdditionalData> { new AdditionalData { Key = "Status Reason", Value = details.StatusReason } };
				response.TransactionType = TransactionType.Refund;
				response.ResultCode = GetResultCode(httpStatus);

				return response;
			}
			catch (EngineException)
			{
				throw;
			}
			catch (Exception e)
			{
				_pluginLogger.Log(LoggingLevel.FATAL, "Received unknown response from the device");

				throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not parse the request", e);
			}
		}

		/// <summary>
		/// Maps payment request entries with the same field rules as ProcessResponse, with two
		/// differences: MerchantReference fills TransactionId, and CardNumber holds only the last
		/// four digits rather than the masked form.
		/// </summary>
		public TransactionResponse ProcessResponsesList(RetrieveListResponse detailsList, bool httpStatus)
		{
			var response = new TransactionResponse();
			foreach (var paymentDetailsResponse in detailsList.PaymentRequests)
			{
				try
				{
					response.EftMessage = paymentDetailsResponse.Description;
					if (paymentDetailsResponse.RequestedAmount != null)
					{
						response.AmountBreakdown.TotalAmount = paymentDetailsResponse.RequestedAmount.Amount;
						response.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance
							.GetCurrencyCode(paymentDetailsResponse.RequestedAmount.Currency);
						response.AmountBreakdown.TipAmount = paymentDetailsResponse.RequestedAmount.Tip;
						response.Ids.TransactionDateTime = paymentDetailsResponse.createdAt.ToString();
					}

					response.Ids.TransactionId = paymentDetailsResponse.MerchantReference;
					response.Ids.EFTTransactionId = paymentDetailsResponse.GatewayPaymentID;
					response.TransactionType = GetTransactionType(paymentDetailsResponse.TransactionType);
					response.AuthorizationStatus = GetAuthStatus(paymentDetailsResponse.Status);
					response.ResultCode = GetResultCode(httpStatus);
					if (paymentDetailsResponse.Metadata != null && paymentDetailsResponse.Metadata.PaymentMethodDetails != null)
					{
						response.VerificationMethod = GetVerificationMethod(paymentDetailsResponse.Metadata.PaymentMethodDetails.VerificationMethod);
						if (paymentDetailsResponse.Metadata.PaymentMethodDetails.Card != null)
						{
							response.CardDetails.CardNumber = paymentDetailsResponse.Metadata.PaymentMethodDetails.Card.Last4;
							response.CardDetails.CardIssuer = paymentDetailsResponse.Metadata.PaymentMethodDetails.Card.Brand;
							response.Ids.AuthCode = paymentDetailsResponse.Metadata.PaymentMethodDetails.AuthorisationCode;
						}
					}

					return response;
				}
				catch (EngineException)
				{
					throw;
				}
				catch (Exception e)
				{
					_pluginLogger.Log(LoggingLevel.FATAL, "Received unknown response from the device, got:\n" + paymentDetailsResponse.Description + "\n " + paymentDetailsResponse.ToString());

					throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not parse the request", e);
				}
			}
			
			// Reached when PaymentRequests is empty: the caller gets the blank response created
			// before the loop, with none of the fields above filled in.
			return response;
		}

		/// <summary>
		/// Only 200 OK and 201 Created count as success. Any other code, including other 2xx codes
		/// such as 204, marks the plugin Undefined and returns false. The body is logged either
		/// way.
		/// </summary>
		public bool UpdateConnectionStatus(IRestResponse response)
		{
			if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
			{
				_eam.OnConnectionStatusChanged(ConnectionStatus.Active);
				_pluginLogger.Log(LoggingLevel.DEBUG, "Response from Log(): " + response.Content);
				return true;
			}

			_eam.OnConnectionStatusChanged(ConnectionStatus.Undefined);
			_pluginLogger.Log(LoggingLevel.ERROR, "Could not send request, response: " + response.Content);
			return false;
		}
		
		private string GetMaskedCardNumber(PaymentMethodDetails paymentMethodDetails)
		{
			return paymentMethodDetails.Card.Bin + "******" + paymentMethodDetails.Card.Last4;
		}

		/// <summary>
		/// Matching is exact and case-sensitive: "SALE" becomes Purchase, "REFUND" becomes Refund,
		/// and anything else, null included, becomes Unknown.
		/// </summary>
		private TransactionType GetTransactionType(string type)
		{
			switch (type)
			{
				case "SALE":
					return TransactionType.Purchase;
				case "REFUND":
					return TransactionType.Refund;
				default:
					return TransactionType.Unknown;
			}
		}
		
		/// <summary>
		/// Collapses the caller's success flag into the host code; there is no partial or retry
		/// state.
		/// </summary>
		private ResultCode GetResultCode(bool httpStatus)
		{
			if (httpStatus)
				return ResultCode.Success;
			return ResultCode.Error;
		}
		
		/// <summary>
		/// Both "CANCELLED" and "CANCELLING" map to Cancelled, so a cancel still in progress
		/// already reads as final. Unknown or null statuses give None.
		/// </summary>
		private AuthorizationStatus GetAuthStatus(string authStatus)
		{
			switch (authStatus)
			{
				case "CANCELLED":
				case "CANCELLING":
					return AuthorizationStatus.Cancelled;
				case "SUCCESSFUL":
					return AuthorizationStatus.Approved;
				case "PENDING":
					return AuthorizationStatus.Pending;
				case "FAILED":
					return AuthorizationStatus.Declined;
				default:
					return AuthorizationStatus.None;
			}
		}
		
		/// <summary>
		/// Unrecognised or null methods fall back to CNP, not None. "Manual", "ON_DEVICE" and
		/// "NONE" all give None, and "ELECTRONIC_SIGNATURE" is treated like "SIGNATURE". "Manual"
		/// is the only mixed-case label, so "MANUAL" falls through to CNP.
		/// </summary>
		private EFTVerificationMethod GetVerificationMethod(string method)
		{
			switch (method)
			{
				case "Manual":
					return EFTVerificationMethod.None;
				case "SIGNATURE":
					return EFTVerificationMethod.Signature;
				case "ONLINE_PIN":
					return EFTVerificationMethod.OnlinePIN;
				case "OFFLINE_PIN":
					return EFTVerificationMethod.OfflinePIN;
				case "OFFLINE_PIN_PLUS_SIGNATURE":
					return EFTVerificationMethod.OfflinePINAndSignature;
				case "SECURED_ELECTRONIC_COMMERCE":
					return EFTVerificationMethod.CNP;
				case "ELECTRONIC_SIGNATURE":
					return EFTVerificationMethod.Signature;
				case "ON_DEVICE":
					return EFTVerificationMethod.None;
				case "NONE":
					return EFTVerificationMethod.None;
				default:
					return EFTVerificationMethod.CNP;
			}
		}

		/// <summary>
		/// Instead of a transaction result, returns a WaitingForInput / FurtherInformationNeeded
		/// response seeded from the purchase request. It holds one Bool verification whose display
		/// text embeds the given link, so the host can show the link and collect a yes/no answer.
		/// </summary>
		internal TransactionResponse ReturnInvalidTokenResponse(PurchaseRequest purchaseRequest, string url)
		{
			var transactionResponse =
				new TransactionResponse(purchaseRequest)
				{
					AuthorizationStatus = AuthorizationStatus.WaitingForInput,
					ResultCode = ResultCode.FurtherInformationNeeded,
					VerificationInfo = new List<Verification>()
				};
			transactionResponse.VerificationInfo.Add(new Verification {
				DataType = DataType.Bool,
				VerificationType = VerificationType.Unknown,
				DisplayText = "Please verify your authentication with this link and push yes when done:\n" + url
			});

			return transactionResponse;
		}
	}
}
