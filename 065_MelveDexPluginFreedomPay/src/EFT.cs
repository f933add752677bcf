/*
 * Connects the host's payment interfaces to a remote payment gateway. Every transaction method
 * follows the same path. It publishes progress and checks the request. It builds a request string
 * with RequestHandler and records the transaction type in the per-instance store. It then posts
 * the request through _eam.DAL and turns the raw reply into a TransactionResponse with
 * ResponseHandler. The store keeps the last response, and for some operations the last request, so
 * later calls can read them. Signature and voice verification rebuild or void the previous
 * transaction from that state. EngineException passes through unchanged, and any other failure is
 * logged and rewrapped as an EFTException with code Unknown.
 */
using System;
using System.Threading.Tasks;

using System.Collections.Generic;
using System.Xml.Linq;
using System.Diagnostics;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;
using MelveDex.Core;
using MelveDex.Plugin.FreedomPay.Services;


namespace MelveDex.Plugin.FreedomPay
{  
  /// <summary>
  /// A single instance serves every interface it lists, so all of them share the same logger, store
  /// and line-item field. Each operation sets the stored transaction type before it posts, so the
  /// store reflects the most recent operation that was attempted.
  /// </summary>
  public class EFT : IPED, IEFT, IPayFeatureFlag, IPreAuth, IToken, IVerification, IStoredCredential, IGiftCard
  {

    /// <summary>
    /// Gives access to the logger, the settings service, the transport (DAL), the line-item service
    /// and, for gift cards, the whole context passed to the gift card service.
    /// </summary>
    private readonly EAManagement _eam;
    private readonly PluginLogger _pluginLogger;
    /// <summary>
    /// Holds state that outlives one call: the last request, the last transaction response and the
    /// current transaction type. Verification and GetLastTransactionAsync depend on it.
    /// </summary>
    private readonly IStoreService _storeService;
    /// <summary>
    /// Line items captured by the most recent SetLineItems call. Each request builder reads this
    /// field right after SetLineItems refreshes it, so its value only applies to the call in
    /// progress.
    /// </summary>
    private XElement _lineItems;
    // IPayFeatureFlags
    public bool IsCashbackFromPOS => true;

    /// <summary>
    /// Cashback and tips are supplied by the POS and are not collected on the terminal. Surcharge,
    /// tax and manual entry are not offered from the POS.
    /// </summary>
    public bool IsCashbackOnTerminal => false;

    public bool IsTipFromPOS => true;

    public bool IsTipOnTerminal => false;

    public bool IsSurchargeFromPOS => false;

    public bool IsTaxFromPOS => false;

    public bool IsManualEntryFromPOS => false;

    public bool IsMOTOFromPOS => true;

    /// <summary>
    /// Responses carry a card token and a receipt. Callers can rely on these rather than asking the
    /// terminal separately.
    /// </summary>
    public bool IsTokenInResponse => true;

    public bool IsTokenEFT => true;
    public bool IsReferencedRefund => true;

    public bool IsStandaloneRefund => true;

    /// <summary>
    /// Only referenced voids are supported, and a void is sent as its own request type rather than
    /// being turned into a refund.
    /// </summary>
    public bool IsVoidAny => false;

    public bool IsProductLevelBlocking => false;

    public bool IsVoucher => false;

    public bool IsReceiptInResponse => true;

    public bool IsVoidHandledAsRefund => false;

    public bool IsForceFlagPossible => false;

    public bool IsInstallmentFromPOS => false;

    public bool IsInstallmentFromPED => false;

    public event EFTProgressUpdate ProgressUpdate;

    /// <summary>
    /// The id keeps one instance's stored state apart from another's. Two instances built with the
    /// same id read and write the same key-value store.
    /// </summary>
    public EFT(EAManagement eam, String id)
    {
      _eam = eam;
      _pluginLogger = eam.PluginLogger;
      // The store is wrapped in StoreService, which turns raw key-value access into typed save and
      // get operations for requests and responses.
      IKeyValueStoreService storeService = new MelveDex.Core.KeyValueStoreService($" MelveDex.Plugin.FreedomPay-{id}");
      _storeService = new StoreService(storeService);
    }

    /// <summary>
    /// Sends a sale to the gateway. It returns the parsed result, or a Cancelled response if the
    /// post times out. All failures other than an EngineException come back as an EFTException.
    /// </summary>
    public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
    {
      PublishProgressUpdate("Processing purchase request");
      _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " +  purchaseRequest);

      try
      {
        // Validate request like payment method provided
        RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

        // Empty Request check
        purchaseRequest = RequestValidationService.ValidateAndNullCheck(purchaseRequest);

        // Refreshes _lineItems before the request is built, so the purchase never carries line
        // items left over from an earlier call.
        SetLineItems();
        string requestObject = RequestHandler.CreatePurchaseRequest(purchaseRequest, _eam.SettingsService, _lineItems);

        // Clears the previous purchase request before saving this one, so a voice authorization
        // made later builds on this sale and not an older one.
        _storeService.ClearLastPurchaseRequest();
        // The request is saved before the post. If the post times out or fails, the store still
        // holds this request, so a voice authorization can be rebuilt from it.
        _storeService.SaveLastRequest(purchaseRequest, FreedomPayRequestTypes.Sale.ToString());
        _storeService.SaveTransactionType(new StoreData()
        {
          TransactionType = TransactionType.Purchase.ToString()
        });

        _pluginLogger.Log(LoggingLevel.DEBUG, $"PosRequest: {requestObject}");
        string response;
        try
        {
          // Execute Transaction
          response = await _eam.DAL.PostAsync(requestObject);
          _pluginLogger.Log(LoggingLevel.DEBUG, $"PosResponse: {response}");
        }
        catch (Exception e)
        {
          // Only a timeout is turned into a normal response. On a timeout the pending transaction
          // is cancelled on the gateway side and a Cancelled status goes back to the caller. The
          // last transaction response is not updated in this case.
          if (e is TimeoutException)
          {
            // delete the transaction with the terminal
            // it wasn't delete by our timeout
            await _eam.DAL.CancelTransaction(requestObject);
            var transactionResponse = new TransactionResponse(purchaseRequest)
            {
              AuthorizationStatus = AuthorizationStatus.Cancelled,
              EftMessage = "Timeout occurred - Transaction was cancelled"
            };

            _pluginLogger.Log(LoggingLevel.DEBUG, $"PurchaseResponse{transactionResponse}");
            return transactionResponse;

          }
          // Any other transport error is rethrown and reaches the outer handler. There it is
          // wrapped as an EFTException unless it is an EngineException.
          throw;
        }

        PublishProgressUpdate("Processing purchase response");
        var result = ResponseHandler.ProcessTransactionResponse(response, purchaseRequest, _eam.SettingsService);
        _pluginLogger.Log(LoggingLevel.DEBUG, $"PurchaseResponse{result}");

        // The response is stored before it is validated. If validation throws,
        // GetLastTransactionAsync and the verification steps still see this result.
        _storeService.SaveLastTransactionResponse(result);
        // Checks the parsed result against what this instance's feature flags allow for a
        // purchase. It may throw, and the outer catch blocks then decide how the error reaches the
        // caller.
        TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
        return result;
      }
      catch (EngineException)
      {
        // EngineException is rethrown as it is, so host-level errors keep their type and are not
        // folded into the generic EFTException.
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in purchase: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
      }
    }

    /// <summary>
    /// Works like PurchaseAsync but builds and parses a refund. The timeout filter sits on the
    /// catch clause, so any other transport error skips it and goes straight to the outer handler.
    /// </summary>
    public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
    {
      PublishProgressUpdate("Processing refund request");
      _pluginLogger.Log(LoggingLevel.DEBUG, "RefundRequest: " + refundRequest);
      try
      {
        // Validate request like payment method provided
        RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());

        //POS Null check can't be a pure function it changes the original reference, but can't return a copy as not overwrite the reference
        refundRequest = RequestValidationService.ValidateAndNullCheck(refundRequest);
        SetLineItems();
        // Both the refund builder and the request builders that follow receive the current line
        // items and the settings service.
        string requestObject = RequestHandler.CreateRefundRequest(refundRequest, _eam.SettingsService, _lineItems);
        _storeService.SaveTransactionType(new StoreData()
        {
          TransactionType = TransactionType.Refund.ToString()
        });
        // The refund is recorded as the last request before the post. It does not clear the
        // previous purchase request first, as PurchaseAsync does.
        _storeService.SaveLastRequest(refundRequest, FreedomPayRequestTypes.Refund.ToString());

        _pluginLogger.Log(LoggingLevel.DEBUG, $"PosRequest: {requestObject}");
        string response;
        try
        {
          // Execute Transaction
          response = await _eam.DAL.PostAsync(requestObject);
          _pluginLogger.Log(LoggingLevel.DEBUG, $"PosResponse: {response}");

        }
        catch (Exception e) when (e is TimeoutException)
        {
          await _eam.DAL.CancelTransaction(requestObject);
          // The cancelled response is built from the original refund request, so it carries the
          // request's own data and no gateway reply.
          var transactionResponse = new TransactionResponse(refundRequest)
          {
            AuthorizationStatus = AuthorizationStatus.Cancelled,
            EftMessage = "Timeout occurred - Transaction was cancelled"
          };

          _pluginLogger.Log(LoggingLevel.DEBUG, $"RefundResponse{transactionResponse}");
          return transactionResponse;


        }

        PublishProgressUpdate("Processing refund response");
        // Refunds use their own response parser, while purchases use ProcessTransactionResponse.
        var result = ResponseHandler.CreateRefundResponse(response, refundRequest, _eam.SettingsService);
        _pluginLogger.Log(LoggingLevel.DEBUG, $"RefundResponse{result}");

        _storeService.SaveLastTransactionResponse(result);
        TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
        return result;
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in refund: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
      }
    }

    /// <summary>
    /// Voids an earlier transaction. It is also called internally when a customer refuses to sign.
    /// It saves neither the request nor the line items, so the stored last request stays that of
    /// the transaction being voided.
    /// </summary>
    public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
    {
      PublishProgressUpdate("Processing void request");
      _pluginLogger.Log(LoggingLevel.DEBUG, "VoidRequest: " + voidRequest);
      try
      {
        // Validate request like payment method provided
        RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());

        // POS Null check can't be a pure function it changes the original reference, but can't return a copy as not overwrite the reference
        voidRequest = RequestValidationService.ValidateAndNullCheck(voidRequest);
        // No SetLineItems call here: the void builder takes only the request and settings.
        var requestObject = RequestHandler.CreateVoidRequest(voidRequest, _eam.SettingsService);
        _storeService.SaveTransactionType(new StoreData()
        {
          TransactionType = TransactionType.Void.ToString()
        });

        _pluginLogger.Log(LoggingLevel.DEBUG, $"PosRequest: {requestObject}");
        string response;
        try
        {
          // Execute Transaction
          response = await _eam.DAL.PostAsync(requestObject);
          _pluginLogger.Log(LoggingLevel.DEBUG, $"PosResponse: {response}");
        }
        catch (Exception e)
        {
          if (e is TimeoutException)
          {
            // delete the transaction with the terminal
            // it wasn't delete by our timeout
            await _eam.DAL.CancelTransaction(requestObject);
            // Here the response is built from the void request itself. When the void comes from a
            // signature decline, the caller checks this Cancelled status and keeps the original
            // transaction approved.
            var transactionResponse = new TransactionResponse(voidRequest)
            {
              AuthorizationStatus = AuthorizationStatus.Cancelled,
              EftMessage = "Timeout occurred - Transaction was cancelled"
            };

            _pluginLogger.Log(LoggingLevel.DEBUG, $"VoidResponse{transactionResponse}");
            return transactionResponse;

          }
          throw;
        }

        PublishProgressUpdate("Processing void response");
        var result = ResponseHandler.CreateVoidResponse(response, voidRequest, _eam.SettingsService);
        _pluginLogger.Log(LoggingLevel.DEBUG, $"VoidResponse{result}");

        // The void result replaces the stored last response.
        // DeclineSignatureAndVoidTransactionAsync has already read the previous response before
        // calling this.
        _storeService.SaveLastTransactionResponse(result);
        TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Void, this, _pluginLogger.GetLogHandle());
        return result;
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in void: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
      }
    }

    /// <summary>
    /// Reads the result from the store and makes no call to the terminal. After a timeout it
    /// returns the response from the previous completed call, because timeouts do not save one.
    /// </summary>
    public async Task<TransactionResponse> GetLastTransactionAsync()
    {
      PublishProgressUpdate("Getting last transaction");
      try
      {
        var transactionResponse = _storeService.GetLastTransactionResponse();
        _pluginLogger.Log(LoggingLevel.DEBUG, $"GetLastTransactionResponse{transactionResponse}");
        return transactionResponse;
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in GetLastTransaction: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
      }
    }

    public Task<string> GetLastRawTransactionDataAsync()
    {
      _pluginLogger.Log(LoggingLevel.TRACE, "GetLastRawTransactionDataAsync()");
      try
      {
        return Task.Run(() => "Not implemented");
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in GetLastRawTransactionData: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
      }
    }

    /// <summary>
    /// Handles verification steps in list order. Voice authentication steps post a new request and
    /// keep the latest result. The first signature step settles the transaction and returns at
    /// once, so later entries are never looked at.
    /// </summary>
    public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
    {
      // Stays null when the list is empty or holds neither voice nor signature entries, and in
      // that case the method returns null.
      TransactionResponse response = null;
      try
      {
        foreach (var v in verifications)
        {
          _pluginLogger.Log(LoggingLevel.DEBUG, $"{v}");

          // VoiceAuth has to be handled first
          if (v.VerificationType == VerificationType.VoiceAuthentication)
          {
            PublishProgressUpdate("Processing voice authentication request");

            response = await ConfirmVoiceAuthorizationAsync(v, ids);
          }


          if (v.VerificationType == VerificationType.Signature)
          {
            PublishProgressUpdate("Processing signature verification request");

            // The raw verification value is read as a yes/no answer to whether the signature was
            // accepted.
            var hasAgreed = VerificationService.ParseBoolean(v.Value);

            if (hasAgreed)
            {
              // An accepted signature makes no gateway call; the stored result is simply marked
              // approved.
              return ApproveLastTransaction();
            }

            // A refused signature voids the stored transaction before the answer is returned.
            return await DeclineSignatureAndVoidTransactionAsync();

          }

        }

        // Reached only when no signature entry was found. The result is that of the last voice
        // authorization, or null if there was none.
        return response;
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Verification Error: {e}");
        // Unlike the other methods, this wrap passes no inner exception, so the cause is visible
        // only in the FATAL log line.
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification");
      }
    }

    /// <summary>
    /// Takes the stored last response, replaces both receipts with new Receipt objects and marks it
    /// approved with a success result code. The stored copy is not saved back.
    /// </summary>
    private TransactionResponse ApproveLastTransaction()
    {
      // Depends on an earlier call having saved a response. The store's behaviour when nothing was
      // saved is not handled here.
      var response = _storeService.GetLastTransactionResponse();
      response.CustomerReceipt = new Receipt(ReceiptType.Customer);
      response.MerchantReceipt = new Receipt(ReceiptType.Merchant);
      response.AuthorizationStatus = AuthorizationStatus.Approved;
      response.ResultCode = ResultCode.Success;
      return response;
    }
    /// <summary>
    /// Reports the outcome of a refused signature. The stored transaction is returned as Declined
    /// only if the void succeeded. If the void did not succeed, the charge still stands, so it is
    /// returned as Approved.
    /// </summary>
    private async Task<TransactionResponse> DeclineSignatureAndVoidTransactionAsync()
    {
      _pluginLogger.Log(LoggingLevel.TRACE, "DeclineSignatureAndVoidTransactionAsync()");
      _pluginLogger.Log(LoggingLevel.DEBUG, "Signature verification declined. Voiding last transaction");
      var lastResponse = _storeService.GetLastTransactionResponse();
      // The void request is built from the last stored response. It must be read before VoidAsync
      // runs, because VoidAsync overwrites the stored response with the void result.
      var voidRequest = RequestHandler.CreateVoidLastPurchaseRequest(lastResponse);

      // Going through the public VoidAsync means the void gets the same validation, timeout cancel
      // and error wrapping as a void requested by the POS.
      var response = await VoidAsync(voidRequest);
      lastResponse.CustomerReceipt = new Receipt(ReceiptType.Customer);
      lastResponse.MerchantReceipt = new Receipt(ReceiptType.Merchant);
      // The result code is Success in both branches. Only AuthorizationStatus tells the caller
      // whether the transaction was reversed.
      lastResponse.ResultCode = ResultCode.Success;


      // For example, if the void comes back Approved, the original sale is returned as Declined.
      // If the void times out, the status is Cancelled, so the sale is returned as Approved.
      if (response.AuthorizationStatus == AuthorizationStatus.Approved)
      {

        lastResponse.AuthorizationStatus = AuthorizationStatus.Declined;
        return lastResponse;

      }

      // Any status other than Approved, such as Declined or Cancelled after a timeout, leaves the
      // original transaction in force.
      lastResponse.AuthorizationStatus = AuthorizationStatus.Approved;
      return lastResponse;

    }

    /// <summary>
    /// Sends a voice authorization built from the verification value, the caller's ids and the last
    /// saved request. Unlike the other posts, it has no timeout handling, so a timeout reaches
    /// VerifyAsync and is wrapped there.
    /// </summary>
    private async Task<TransactionResponse> ConfirmVoiceAuthorizationAsync(Verification verification, TransactionIdentification id)
    {
      // This is the request saved by the last purchase or refund, or by the last pre-auth that got
      // a reply, depending on which ran most recently.
      var lastPurchaseRequest = _storeService.LastFreedomPayRequest;
      var request = RequestHandler.CreateVoiceAuthRequest(verification, id, lastPurchaseRequest, _eam.SettingsService);

      _pluginLogger.Log(LoggingLevel.DEBUG, $"PosRequest: {request}");
      // Execute Transaction
      var response = await _eam.DAL.PostAsync(request);
      _pluginLogger.Log(LoggingLevel.DEBUG, $"PosResponse: {response}");

      // Process response
      var result = ResponseHandler.CreateVoiceAuthResponse(response, lastPurchaseRequest, _eam.SettingsService);
      _pluginLogger.Log(LoggingLevel.DEBUG, $"VoiceAuthResponse: {result}");

      // The voice authorization result becomes the stored last response. A signature step that
      // comes after it in the same list therefore approves or voids this result.
      _storeService.SaveLastTransactionResponse(result);
      // It is validated as a purchase, whatever kind of request was saved before it.
      TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
      return result;
    }

    /// <summary>
    /// Places a pre-authorization. Unlike a purchase, it saves the request as the last request only
    /// after a parsed reply arrives. A timed-out pre-auth therefore leaves the previous saved
    /// request in place.
    /// </summary>
    public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest authRequest)
    {
      PublishProgressUpdate("Processing pre-authorization request");
      _pluginLogger.Log(LoggingLevel.INFO, "PreAuthRequest: " + authRequest);

      try
      {
        // Validate request like payment method provided
        RequestValidationService.ValidatePurchaseRequest(authRequest, this, _pluginLogger.GetLogHandle());

        // Empty Request check
        authRequest = RequestValidationService.ValidateAndNullCheck(authRequest);


        SetLineItems();
        // The pre-auth is built from the same PurchaseRequest type and validation rules as a sale,
        // but it goes through the auth request builder.
        var requestObject = RequestHandler.CreateAuthRequest(authRequest, _eam.SettingsService, _lineItems);
        _storeService.SaveTransactionType(new StoreData()
        {
          TransactionType = TransactionType.PreAuth.ToString()
        });

        _pluginLogger.Log(LoggingLevel.DEBUG, $"PosRequest: {requestObject}");
        
        string response;
        try
        {
          // Execute Transaction
          response = await _eam.DAL.PostAsync(requestObject);
          _pluginLogger.Log(LoggingLevel.DEBUG, $"PosResponse: {response}");

        }
        catch (Exception e) when (e is TimeoutException)
        {
          // The gateway transaction is cancelled first, so a hold that may have been placed is not
          // left open while the caller sees Cancelled.
          await _eam.DAL.CancelTransaction(requestObject);
          var transactionResponse = new TransactionResponse(authRequest)
          {
            AuthorizationStatus = AuthorizationStatus.Cancelled,
            EftMessage = "Timeout occurred - Transaction was cancelled"
          };

          _pluginLogger.Log(LoggingLevel.DEBUG, $"PreAuthResponse{transactionResponse}");
          return transactionResponse;
        }

        PublishProgressUpdate("Processing pre-authorization response");
        var result = ResponseHandler.CreateAuthResponse(response, authRequest, _eam.SettingsService);
        _pluginLogger.Log(LoggingLevel.DEBUG, $"PreAuthResponse: {result}");

        _storeService.SaveLastTransactionResponse(result);
        // The request is saved under the Auth request type, after the response has been stored.
        _storeService.SaveLastRequest(authRequest, FreedomPayRequestTypes.Auth.ToString());
        TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.PreAuth, this, _pluginLogger.GetLogHandle());
        return result;
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in PreAuth: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth", e);
      }
    }

    /// <summary>
    /// Completes an earlier pre-authorization. It skips the payment-method validation that the
    /// other pre-auth calls run and only does the null check.
    /// </summary>
    public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
    {
      PublishProgressUpdate("Processing finalize pre-authorization request");
      _pluginLogger.Log(LoggingLevel.INFO, "FinalizePreRequest: " + finalizePreAuthRequest);
      try
      {
        // Empty Request check
        finalizePreAuthRequest = RequestValidationService.ValidateAndNullCheck(finalizePreAuthRequest);

        // The finalize request carries the current line items, so the final basket can differ from
        // the one sent with the pre-auth.
        SetLineItems();
        var requestObject = RequestHandler.FinalizeAuthRequest(finalizePreAuthRequest, _eam.SettingsService, _lineItems);
        _storeService.SaveTransactionType(new StoreData()
        {
          TransactionType = TransactionType.FinalizePreAuth.ToString()
        });

        _pluginLogger.Log(LoggingLevel.DEBUG, $"PosRequest: {requestObject}");
        string response;
        try
        {
          // Execute Transaction
          response = await _eam.DAL.PostAsync(requestObject);
          _pluginLogger.Log(LoggingLevel.DEBUG, $"PosResponse: {response}");

        }
        catch (Exception e) when (e is TimeoutException)
        {
          await _eam.DAL.CancelTransaction(requestObject);
          var transactionResponse = new TransactionResponse(finalizePreAuthRequest)
          {
            AuthorizationStatus = AuthorizationStatus.Cancelled,
            EftMessage = "Timeout occurred - Transaction was cancelled"
          };

          _pluginLogger.Log(LoggingLevel.DEBUG, $"FinalizePreAuthResponse{transactionResponse}");
          return transactionResponse;
        }

        PublishProgressUpdate("Processing finalize pre-authorization response");
        var result = ResponseHandler.FinalizeAuthResponse(response, finalizePreAuthRequest, _eam.SettingsService);
        _pluginLogger.Log(LoggingLevel.DEBUG, $"FinalizePreAuthResponse: {result}");

        _storeService.SaveLastTransactionResponse(result);
        TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());
        return result;
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in FinalizePreAuth: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not finalize the pre-auth", e);
      }
    }

    /// <summary>
    /// Changes an existing pre-authorization using a PurchaseRequest. It follows the same steps as
    /// PreAuthAsync but does not save the request for later verification.
    /// </summary>
    public async Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
    {
      PublishProgressUpdate("Processing update pre-authorization request");
      _pluginLogger.Log(LoggingLevel.INFO, "UpdatePreAuthRequest: " + purchaseRequest);
      try
      {
        // Validate request like payment method provided
        RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

        // Empty Request check
        purchaseRequest = RequestValidationService.ValidateAndNullCheck(purchaseRequest);

        SetLineItems();
        // Builds an update rather than a new auth from the same kind of request, so what the
        // gateway receives depends on this builder.
        var requestObject = RequestHandler.CreateUpdatePreAuthRequest(purchaseRequest, _eam.SettingsService, _lineItems);
        _storeService.SaveTransactionType(new StoreData()
        {
          TransactionType = TransactionType.UpdatePreAuth.ToString()
        });

        _pluginLogger.Log(LoggingLevel.DEBUG, $"PosRequest: {requestObject}");
        string response;
        try
        {
          // Execute Transaction
          response = await _eam.DAL.PostAsync(requestObject);
          _pluginLogger.Log(LoggingLevel.DEBUG, $"PosResponse: {response}");

        }
        catch (Exception e) when (e is TimeoutException)
        {
          await _eam.DAL.CancelTransaction(requestObject);
          var transactionResponse = new TransactionResponse(purchaseRequest)
          {
            AuthorizationStatus = AuthorizationStatus.Cancelled,
            EftMessage = "Timeout occurred - Transaction was cancelled"
          };

          _pluginLogger.Log(LoggingLevel.DEBUG, $"UpdatePreAuthResponse{transactionResponse}");
          return transactionResponse;
        }

        PublishProgressUpdate("Processing update pre-authorization response");
        var result = ResponseHandler.CreateUpdatePreAuthResponse(response, purchaseRequest, _eam.SettingsService);
        _pluginLogger.Log(LoggingLevel.DEBUG, $"UpdatePreAuthResponse: {result}");

        _storeService.SaveLastTransactionResponse(result);
        TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.UpdatePreAuth, this, _pluginLogger.GetLogHandle());
        return result;
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in UpdatePreAuthAsync: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not update the pre-auth", e);
      }
    }

    /// <summary>
    /// Cancels a pre-authorization with a VoidRequest. Unlike VoidAsync, it sends the current line
    /// items with the cancel request.
    /// </summary>
    public async Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
    {
      PublishProgressUpdate("Processing cancel pre-authorization request");
      _pluginLogger.Log(LoggingLevel.INFO, "CancelPreAuthRequest: " + voidRequest);
      try
      {
        // Validate request like payment method provided
        RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());

        // Empty Request check
        voidRequest = RequestValidationService.ValidateAndNullCheck(voidRequest);

        SetLineItems();
        // The cancel goes through its own builder, not the plain void builder, even though the
        // input type is the same.
        var requestObject = RequestHandler.CancelPreAuthRequest(voidRequest, _eam.SettingsService, _lineItems);
        _storeService.SaveTransactionType(new StoreData()
        {
          TransactionType = TransactionType.CancelPreAuth.ToString()
        });

        _pluginLogger.Log(LoggingLevel.DEBUG, $"PosRequest: {requestObject}");
        string response;
        try
        {
          // Execute Transaction
          response = await _eam.DAL.PostAsync(requestObject);
          _pluginLogger.Log(LoggingLevel.DEBUG, $"PosResponse: {response}");

        }
        catch (Exception e) when (e is TimeoutException)
        {
          // The reply from the cancel call is assigned here but is not read again before the
          // method returns.
          response = await _eam.DAL.CancelTransaction(requestObject);
          var transactionResponse = new TransactionResponse(voidRequest)
          {
            AuthorizationStatus = AuthorizationStatus.Cancelled,
            EftMessage = "Timeout occurred - Transaction was cancelled"
          };

          _pluginLogger.Log(LoggingLevel.DEBUG, $"CancelPreAuthResponse{transactionResponse}");
          return transactionResponse;
        }

        PublishProgressUpdate("Processing cancel pre-authorization response");
        var result = ResponseHandler.CreateCancelPreAuthResponse(response, voidRequest, _eam.SettingsService);
        _pluginLogger.Log(LoggingLevel.DEBUG, $"CancelPreAuthResponse: {result}");

        _storeService.SaveLastTransactionResponse(result);
        TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.CancelPreAuth, this, _pluginLogger.GetLogHandle());
        return result;
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in CancelPreAuthAsync: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the pre-auth", e);
      }
    }

    /// <summary>
    /// Returns a new TokenService on each call. Nothing from this instance is passed to it.
    /// </summary>
    public ITokenService GetTokenService()
    {
      return new TokenService();
    }

    /// <summary>
    /// Asks the gateway to create a card token. It follows the common flow without request
    /// validation or line items, and the result is stored as the last transaction.
    /// </summary>
    public async Task<TransactionResponse> CreateTokenAsync(TokenRequest tokenRequest)
    {
      PublishProgressUpdate("Processing create token request");
      _pluginLogger.Log(LoggingLevel.INFO, "CreateTokenRequest: " + tokenRequest);
      try
      {
        // POS Null check can't be a pure function it changes the original reference, but can't return a copy as not overwrite the reference
        tokenRequest = RequestValidationService.ValidateAndNullCheck(tokenRequest);
        // Only the null check runs before the request is built, so feature-flag validation happens
        // only on the response.
        var requestObject = RequestHandler.CreateTokenRequest(tokenRequest, _eam.SettingsService);

        _storeService.SaveTransactionType(new StoreData()
        {
          TransactionType = TransactionType.CreateToken.ToString()
        });

        _pluginLogger.Log(LoggingLevel.DEBUG, $"PosRequest: {requestObject}");
        string response;
        try
        {
          // Execute Transaction
          response = await _eam.DAL.PostAsync(requestObject);
          _pluginLogger.Log(LoggingLevel.DEBUG, $"PosResponse: {response}");
        }
        catch (Exception e)
        {
          // A timeout is handled as in the other operations. The token request is cancelled at the
          // gateway and a Cancelled response is returned without a token.
          if (e is TimeoutException)
          {
            // delete the transaction with the terminal
            // it wasn't delete by our timeout
            await _eam.DAL.CancelTransaction(requestObject);
            var transactionResponse = new TransactionResponse(tokenRequest)
            {
              AuthorizationStatus = AuthorizationStatus.Cancelled,
              EftMessage = "Timeout occurred - Transaction was cancelled"
            };

            _pluginLogger.Log(LoggingLevel.DEBUG, $"CreateTokenResponse{transactionResponse}");
            return transactionResponse;

          }
          throw;
        }

        PublishProgressUpdate("Processing create token response");
        var result = ResponseHandler.CreateTokenResponse(response, tokenRequest, _eam.SettingsService);
        _pluginLogger.Log(LoggingLevel.DEBUG, $"CreateTokenResponse: {result}");

        _storeService.SaveLastTransactionResponse(result);
        TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.CreateToken, this, _pluginLogger.GetLogHandle());
        return result;
      }
      catch (EngineException)
      {
        throw;
      }
      catch (Exception e)
      {
        _pluginLogger.Log(LoggingLevel.FATAL, $"Error in CreateTokenAsync: {e}");
        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not create Token", e);
      }
    }

    /// <summary>
    /// Logs every message at TRACE level even when no one listens, then raises ProgressUpdate.
    /// Handlers run on the calling thread before the operation goes on.
    /// </summary>
    private void PublishProgressUpdate(String message)
    {
      _pluginLogger.Log(LoggingLevel.TRACE, $"PublishProgressUpdate(): Message={message}");
      // The null-conditional call allows there to be no subscribers at all.
      ProgressUpdate?.Invoke(message);
    }
    /// <summary>
    /// Returns a new gift card service on each call, built on the same context that this class
    /// uses.
    /// </summary>
    public IGiftCardService GetGiftCardService()
    {
      _pluginLogger.Log(LoggingLevel.TRACE, "GetGiftCardService");
      return new COM.GiftCardService(_eam);
    }

    /// <summary>
    /// Copies the host's current line items into _lineItems, or leaves it null if there is no
    /// line-item service or it has no items.
    /// </summary>
    private void SetLineItems()
    {
      // Resets the field first so that, when no items are available, the request gets null instead
      // of the items from the previous transaction.
      _lineItems = null;
      if (_eam.LineItemService?.LineItems != null)
        _lineItems = _eam.LineItemService.LineItems;
    }

  }

}
