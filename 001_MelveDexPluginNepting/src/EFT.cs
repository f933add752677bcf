/*
 * Handles purchase, refund, void and last-transaction requests for the host. Purchase, refund and
 * void each publish a progress message, validate the request, and build fresh request and response
 * handlers and a login service. They then subscribe to device messages from the shared interaction
 * service, check the login token, call EFTService and validate its response against the expected
 * transaction type. Progress text from these steps and from the device reaches the host through
 * one ProgressUpdate event, with consecutive repeats dropped. EngineException escapes unchanged,
 * and any other failure is logged and wrapped in an EFTException with code Unknown.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Nepting.Services;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Nepting
{
	public class EFT : IEFT, IPayFeatureFlag, IPED, IQR
	{
		private readonly EFTService _eftService;
		private readonly IPluginLogger _pluginLogger;
		private readonly ISettingsService _settingsService;
		private readonly IStoreService _storeService;
		private readonly IInteractionService _interactionService;
		private readonly IDal _dal;
		
		#region Feature flag properties
		public bool IsCashbackFromPOS => false;
		public bool IsCashbackOnTerminal => false;
		public bool IsTipFromPOS => false;
		public bool IsTipOnTerminal => false;
		public bool IsSurchargeFromPOS => false;
		public bool IsTaxFromPOS => false;
		public bool IsManualEntryFromPOS => false;
		public bool IsMOTOFromPOS => false;
		public bool IsTokenInResponse => false;
		public bool IsTokenEFT => false;
		public bool IsReferencedRefund => true;
		public bool IsStandaloneRefund => true;
		public bool IsVoidAny => true;
		public bool IsProductLevelBlocking => false;
		public bool IsVoucher => false;
		public bool IsReceiptInResponse => false;
		public bool IsVoidHandledAsRefund => false;
		public bool IsForceFlagPossible => false;
		public bool IsInstallmentFromPOS => false;
		public bool IsInstallmentFromPED => false;
		#endregion



		/// <summary>
		/// Internal, so only code in this assembly, such as EAManagement.GetEFT, creates it. The
		/// EFTService built here lives as long as this object and serves every operation.
		/// </summary>
		internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger,  IStoreService storeService, IInteractionService interactionService)
		{
			_pluginLogger = pluginLogger;
			_settingsService = settingsService;
			_dal = dal;
			_storeService = storeService;
			_interactionService = interactionService;
			_eftService = new EFTService(dal, _storeService, _pluginLogger, _interactionService, _settingsService);
		}

		/// <summary>
		/// The request is validated before any handler is built or the device subscription is made,
		/// so a rejected request leaves no subscription behind. The token check gets a new login
		/// service and passes false as its last argument, unlike the true used by the background
		/// login.
		/// </summary>
		public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
		{
			_pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
			try
			{
				PublishProgressUpdate("Processing purchase request");
				RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
				IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
				IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
				ILoginService _loginService = new LoginService(_storeService, _dal, _pluginLogger, _interactionService);

				//subscribe EFT message update
				await SubscribePublishProgressAsync();

				_pluginLogger.Log(LoggingLevel.DEBUG, "Check if Login is Required!");

				await _eftService.ValidateTokenAsync(requestHandler, responseHandler, _loginService, false);
				TransactionResponse transactionResponse = await _eftService.PurchaseAsync(purchaseRequest,requestHandler, responseHandler);
				PublishProgressUpdate("Processing purchase response");
				TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
				return transactionResponse;

			}
			catch (EngineException)
			{
				throw;

			}
			catch (Exception ex)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: "+  ex);
				throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
			}
		}

		/// <summary>
		/// Follows PurchaseAsync step for step, with refund validation, EFTService.RefundAsync and
		/// Refund as the type for the response check.
		/// </summary>
		public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
		{
			_pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
			try
			{
				PublishProgressUpdate("Processing refund request");
				RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
				IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
				IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
				ILoginService _loginService = new LoginService(_storeService, _dal, _pluginLogger, _interactionService);

				await SubscribePublishProgressAsync();

				_pluginLogger.Log(LoggingLevel.DEBUG, "Check if Login is Required!");

				await _eftService.ValidateTokenAsync(requestHandler, responseHandler, _loginService, false);
				TransactionResponse transactionResponse = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);
				PublishProgressUpdate("Processing refund response");
				TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
				return transactionResponse;

			}
			catch (EngineException)
			{
				throw;

			}
			catch (Exception ex)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "Refund exception: " + ex);
				throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
			}
		}

		/// <summary>
		/// Follows PurchaseAsync step for step, with void validation, EFTService.VoidAsync and Void
		/// as the type for the response check.
		/// </summary>
		public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
		{
			_pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
			try
			{
				PublishProgressUpdate("Processing void request");
				RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
				IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
				IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
				ILoginService _loginService = new LoginService(_storeService, _dal, _pluginLogger, _interactionService);

				await SubscribePublishProgressAsync();

				_pluginLogger.Log(LoggingLevel.DEBUG, "Check if Login is Required!");

				await _eftService.ValidateTokenAsync(requestHandler, responseHandler, _loginService, false);
				TransactionResponse transactionResponse = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);
				PublishProgressUpdate("Processing void response");
				TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());
				return transactionResponse;

			}
			catch (EngineException)
			{
				throw;

			}
			catch (Exception ex)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "Void exception: " + ex);
				throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
			}
		}

		/// <summary>
		/// No request is validated here, and the response is checked against the type it reports
		/// itself. If EFTService returns null, reading TransactionType throws a
		/// NullReferenceException, which the general catch wraps as an EFTException.
		/// </summary>
		public async Task<TransactionResponse> GetLastTransactionAsync()
		{
			_pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
			try
			{
				IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
				IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
				ILoginService _loginService = new LoginService(_storeService, _dal, _pluginLogger, _interactionService);

				PublishProgressUpdate("Getting last transaction");
				await SubscribePublishProgressAsync();

				_pluginLogger.Log(LoggingLevel.DEBUG, "Check if Login is Required!");

				await _eftService.ValidateTokenAsync(requestHandler, responseHandler, _loginService, false);
				TransactionResponse transactionResponse = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
				TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
				return transactionResponse;

			}
			catch (EngineException)
			{
				throw;

			}
			catch (Exception ex)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "Get last transaction exception: " + ex);
				throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
			}
		}

		/// <summary>
		/// Skips the progress message, the device subscription and the token check, and calls
		/// EFTService directly. The returned text is whatever TransactionResponse.ToString yields.
		/// </summary>
		public async Task<string> GetLastRawTransactionDataAsync()
		{
			_pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
			try
			{
				IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
				IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
				TransactionResponse lastTransaction = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
				TransactionResponseValidationService.ValidateTransactionResponse(lastTransaction, lastTransaction.TransactionType, this, _pluginLogger.GetLogHandle());
				return lastTransaction.ToString();
			}
			catch (EngineException)
			{
				throw;
			}
			catch (Exception ex)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "Get last raw transaction exception: " + ex);
				throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
			}
		}

		public event EFTProgressUpdate ProgressUpdate;
		/// <summary>
		/// Holds the last text published on ProgressUpdate. It is kept across operations and shared
		/// by messages from this class and from the device.
		/// </summary>
		private string _lastMessage = string.Empty;

		/// <summary>
		/// Removing before adding keeps one subscription for this instance however many operations
		/// run, because removing a handler that is not attached does nothing. Other EFT instances
		/// subscribe separately to the same interaction service.
		/// </summary>
		private async Task SubscribePublishProgressAsync()
		{
			_interactionService.EFTDeviceMessageUpdate -= PublishProgressUpdate;
			_interactionService.EFTDeviceMessageUpdate += PublishProgressUpdate;
		}

		/// <summary>
		/// Drops a message only when it equals the one just published. Example: a purchase
		/// publishes Processing purchase request and ends with Processing purchase response. The
		/// next purchase's request text differs from that last message, so it is published again,
		/// while a device sending the same text twice in a row shows once.
		/// </summary>
		private void PublishProgressUpdate(string message)
		{
			//Reduce spam updating progress messages if its the same message
			if (message == _lastMessage)
			{
				return;
			}

			_lastMessage = message;
			_pluginLogger.Log(LoggingLevel.INFO, "PublishProgressUpdate(): Message=" + message);
			ProgressUpdate?.Invoke(message);
		}

	}
}
