/*
 * Adapts a card-payment service to the host's EFT interfaces, covering purchase, refund, void,
 * pre-authorisation, transaction lookup, a two-step EBT purchase and gift cards. Most operations
 * follow the same path: they publish a progress message, validate the request and record its
 * TransactionId in the shared store. They then send the request through a new RequestHandler, map
 * the reply through a ResponseHandler, mark the connection Inactive and validate the mapped
 * response. An EBT purchase is held in memory and only sent once VerifyAsync supplies the benefit
 * type. EngineExceptions pass through HandleError and are rethrown unchanged, and any other
 * exception is logged and wrapped in an EFTException with code Unknown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using RestSharp;
using MelveDex.Plugin.Telsarel.Standard;
using MelveDex.Plugin.Telsarel.Standard.COM;

namespace MelveDex.Plugin.Telsarel
{
    /// <summary>
    /// One instance carries state between calls: the store entry under storeKey, which most
    /// transaction methods write and the "last transaction" methods read, and lastRequest, which
    /// links PurchaseAsync to VerifyAsync.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IGetTransaction, IPreAuth, IVerification, IGiftCard
    {
        #region Feature Flags

        /// <summary>
        /// Fixed capability answers for the host: tips, tax and manual entry may come from the POS,
        /// while cashback, surcharge, MOTO and instalments are reported as unavailable.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => true;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => true;
        public bool IsManualEntryFromPOS => true;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => true;
        public bool IsTokenEFT => true;
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsVoidAny => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        #endregion

        #region Implementation

        /// <summary>
        /// Supplies settings, the persistent string store, the connection-status callback and the
        /// logger; every RequestHandler and ResponseHandler here is built from it.
        /// </summary>
        private readonly Standard.EAManagement _eam;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Key under which the id of the most recent purchase, refund or pre-auth request is kept,
        /// so GetLastTransactionAsync can look it up later.
        /// </summary>
        private const string storeKey = "LastTransactionID";
        /// <summary>
        /// Set only by the EBT branch of PurchaseAsync and read by VerifyAsync, which sends it once
        /// the benefit type is known.
        /// </summary>
        private PurchaseRequest lastRequest;

        public EFT(Standard.EAManagement eam)
        {
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Raised with a short status text at each stage of an operation; it may have no
        /// subscribers.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// The store is written before anything is sent, so even a purchase that later fails
        /// becomes the "last transaction" for lookup.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"PurchaseAsync()");
            try
            {
                PublishProgressUpdate("Processing purchase request");
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
                _eam.Store.AddOrUpdateString(storeKey, purchaseRequest.TransactionId);
                RequestHandler rh = new RequestHandler(_eam.GetSettingsService(), _eam);
                ResponseHandler rr = new ResponseHandler(_eam.GetSettingsService(), _eam);
                // EBT and EBT cash are not sent yet: the request is parked in lastRequest and an
                // intermediate response from EBTValidationResponse is returned, and the caller is
                // expected to follow with VerifyAsync.
                if (purchaseRequest.TenderType == TenderType.EBTCash || purchaseRequest.TenderType == TenderType.EBT)
                {
                    lastRequest = purchaseRequest;
                    return rr.EBTValidationResponse(purchaseRequest);
                }
                else
                {
                    var response = await rh.PurchaseAsync(purchaseRequest);
                    PublishProgressUpdate("Processing purchase response");
                    // The response is mapped before the connection is marked Inactive, and the
                    // mapped result is validated last, so a validation failure still leaves the
                    // status Inactive.
                    TransactionResponse transResp = rr.ProcessEFTResponse(response, purchaseRequest, TransactionType.Purchase);
                    _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                    TransactionResponseValidationService.ValidateTransactionResponse(transResp, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                    return transResp;

                }
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in purchase: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"RefundAsync()");
            try
            {
                PublishProgressUpdate("Processing refund request");
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
                // The refund's own id replaces any earlier purchase id, so "last transaction"
                // means the most recent request of any of these kinds.
                _eam.Store.AddOrUpdateString(storeKey, refundRequest.TransactionId);
                RequestHandler rh = new RequestHandler(_eam.GetSettingsService(), _eam);
                ResponseHandler rr = new ResponseHandler(_eam.GetSettingsService(), _eam);
                var response = await rh.RefundAsync(refundRequest);
                PublishProgressUpdate("Processing purchase response");
                TransactionResponse transResp = rr.ProcessEFTResponse(response, refundRequest, TransactionType.Refund);
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                TransactionResponseValidationService.ValidateTransactionResponse(transResp, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return transResp;
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in refund: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"VoidAsync()");
            try
            {
                // Unlike the purchase and refund paths, a void does not update the store, so the
                // last-transaction id keeps pointing at the request that came before it.
                PublishProgressUpdate("Processing void request");
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
                RequestHandler rh = new RequestHandler(_eam.GetSettingsService(), _eam);
                ResponseHandler rr = new ResponseHandler(_eam.GetSettingsService(), _eam);
                var response = await rh.VoidAsync(voidRequest);
                PublishProgressUpdate("Processing void response");
                TransactionResponse transResp = rr.ProcessEFTResponse(response, voidRequest, TransactionType.Void);
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                TransactionResponseValidationService.ValidateTransactionResponse(transResp, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                return transResp; 
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in void: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex); 
            }
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastTransactionAsync()");
            try
            {
                PublishProgressUpdate("Getting last transaction");
                // An absent key yields the default "", so "never stored" and "stored empty" both
                // lead to TransactionNotFound.
                string storeKeyValue = _eam.Store.GetString(storeKey, "");

                if (string.IsNullOrEmpty(storeKeyValue))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Unable to find previous transaction");
                    throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Unable to find previous transaction");
                }

                TransactionIdentification ids = new TransactionIdentification();
                ids.TransactionId = storeKeyValue;
                // Only the TransactionId is filled in; other identification fields stay at their
                // defaults for the lookup.
                return await GetTransactionAsync(ids);
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in GetLastTransactionAsync: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex); 
            }
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastRawTransactionDataAsync()");
            try
            {
                PublishProgressUpdate("Getting last transaction");
                // Same store lookup as GetLastTransactionAsync, but this returns the unparsed
                // reply body.
                string storeKeyValue = _eam.Store.GetString(storeKey, "");

                if (string.IsNullOrEmpty(storeKeyValue))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Unable to find previous transaction");
                    throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Unable to find previous transaction");
                }

                TransactionIdentification ids = new TransactionIdentification();
                ids.TransactionId = storeKeyValue;
                return await GetRawTransactionAsync(ids);
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in GetLastRawTransactionData: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }


        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetTransactionAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"TransactionIdentification: {originalIds.ToString()}");
            try
            {
                PublishProgressUpdate("Getting transaction");
                RequestHandler rh = new RequestHandler(_eam.GetSettingsService(), _eam);
                ResponseHandler rr = new ResponseHandler(_eam.GetSettingsService(), _eam);
                var response = await rh.GetTransactionAsync(originalIds);
                // ResponseHandler needs a request object; a bare BaseRequest carrying just the
                // looked-up id stands in for the original request.
                BaseRequest br = new BaseRequest();
                br.TransactionId = originalIds.TransactionId;
                // The type passed in is Unknown, and validation below uses whatever type the
                // mapped response reports.
                TransactionResponse transResp = rr.ProcessEFTResponse(response, br, TransactionType.Unknown);
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                TransactionResponseValidationService.ValidateTransactionResponse(transResp, transResp.TransactionType, this, _pluginLogger.GetLogHandle());
                return transResp;
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in GetTransactionAsync: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", ex); 
            }
        }

        public async Task<string> GetRawTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetRawTransactionAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"TransactionIdentification: {originalIds.ToString()}");
            try
            {
                PublishProgressUpdate("Getting transaction");
                // Only the RequestHandler is used: the raw body is returned without mapping or
                // validation, and the connection status is not changed.
                RequestHandler rh = new RequestHandler(_eam.GetSettingsService(), _eam);
                var response = await rh.GetTransactionAsync(originalIds);
                return response.Content;
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in GetRawTransactionAsync: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the raw transaction data", ex); 
            }
        }

        /// <summary>
        /// Completes an EBT purchase started by PurchaseAsync, with exactly one string verification
        /// naming the benefit type.
        /// </summary>
        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, $"VerifyAsync()");
                _pluginLogger.Log(LoggingLevel.DEBUG, $"TransactionIdentification: {ids.ToString()}");
                _pluginLogger.Log(LoggingLevel.DEBUG, $"List<Verification>: ");
                foreach (var verification in verifications)
                {
                    _pluginLogger.Log(LoggingLevel.DEBUG, $"{verification.ToString()}");
                }

                PublishProgressUpdate("Processing purchase request");
                // The parked request is validated again and its id becomes the last-transaction id
                // before any of the checks below run.
                RequestValidationService.ValidatePurchaseRequest(lastRequest, this, _pluginLogger.GetLogHandle());
                _eam.Store.AddOrUpdateString(storeKey, lastRequest.TransactionId);
                RequestHandler rh = new RequestHandler(_eam.GetSettingsService(), _eam);
                ResponseHandler rr = new ResponseHandler(_eam.GetSettingsService(), _eam);
                
                // Guards against verifying a different transaction than the one parked, for
                // example after a second EBT purchase has replaced lastRequest.
                if (ids.TransactionId != lastRequest.TransactionId)
                {
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "EBT request did not match the original request");
                }

                // Together with the next check this requires exactly one verification; both are
                // tested before verifications[0] is read.
                if (verifications.Count > 1)
                {
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "Multiple verifications sent in. Expected only one");
                }

                if (verifications.Count == 0)
                {
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "No verification sent in");
                }

                if (verifications[0].DataType != DataType.String)
                {
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "Value is not string");
                }

                // The match ignores case: "food" becomes "FOOD" and passes, while "snap" becomes
                // "SNAP" and is rejected with RequestArgumentError.
                if (verifications[0].Value.ToString().ToUpper() != "CASH" && verifications[0].Value.ToString().ToUpper() != "FOOD" &&verifications[0].Value.ToString().ToUpper() != "WITHDRAWAL")
                {
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, $"EBT Value {verifications[0].Value} is not a valid option");
                }

                // The upper-cased value is what gets sent, so "food" goes out as "FOOD".
                var response = await rh.EBTPurchaseAsync(lastRequest, verifications[0].Value.ToString().ToUpper());
                PublishProgressUpdate("Processing purchase response");
                TransactionResponse transResp = rr.ProcessEFTResponse(response, lastRequest, TransactionType.Purchase);
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                TransactionResponseValidationService.ValidateTransactionResponse(transResp, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return transResp;
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this logs the full exception text, including the stack
                // trace, instead of only its message.
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in VerifyAsync: {ex.ToString()}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification", ex);
            }
        }

        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"PublishProgressUpdate(): Message={message}");
            // The null-conditional call makes publishing a no-op when nobody has subscribed.
            ProgressUpdate?.Invoke(message);
        }

        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"PreAuth()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"PurchaseRequest: {purchaseRequest.ToString()}");
            try
            {
                PublishProgressUpdate("Processing pre-authorization request");
                // No request validation runs before sending; the id is stored and the request goes
                // out directly.
                _eam.Store.AddOrUpdateString(storeKey, purchaseRequest.TransactionId);
                RequestHandler rh = new RequestHandler(_eam.GetSettingsService(), _eam);
                ResponseHandler rr = new ResponseHandler(_eam.GetSettingsService(), _eam);
                var response = await rh.PreAuthAsync(purchaseRequest);
                PublishProgressUpdate("Processing pre-authorization response");
                TransactionResponse transResp = rr.ProcessEFTResponse(response, purchaseRequest, TransactionType.PreAuth);
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                TransactionResponseValidationService.ValidateTransactionResponse(transResp, TransactionType.PreAuth, this, _pluginLogger.GetLogHandle());
                return transResp;
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in PreAuthAsync: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth", ex);
            }
        }

        public async Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"UpdatePreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"PurchaseRequest: {purchaseRequest.ToString()}");
            try
            {
                PublishProgressUpdate("Processing update pre-authorization request");
                // The update is recorded under its own TransactionId, replacing the id of the
                // original pre-auth in the store.
                _eam.Store.AddOrUpdateString(storeKey, purchaseRequest.TransactionId);
                RequestHandler rh = new RequestHandler(_eam.GetSettingsService(), _eam);
                ResponseHandler rr = new ResponseHandler(_eam.GetSettingsService(), _eam);
                var response = await rh.UpdatePreAuthAsync(purchaseRequest);
                PublishProgressUpdate("Processing update pre-authorization response");
                TransactionResponse transResp = rr.ProcessEFTResponse(response, purchaseRequest, TransactionType.UpdatePreAuth);
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                TransactionResponseValidationService.ValidateTransactionResponse(transResp, TransactionType.UpdatePreAuth, this, _pluginLogger.GetLogHandle());
                return transResp;
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in UpdatePreAuthAsync: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not update the pre-auth", ex);
            }
        }

        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"FinalizePreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"FinalizePreAuthRequest: {finalizePreAuthRequest.ToString()}");
            try
            {
                PublishProgressUpdate("Processing finalize pre-authorization request");
                _eam.Store.AddOrUpdateString(storeKey, finalizePreAuthRequest.TransactionId);
                RequestHandler rh = new RequestHandler(_eam.GetSettingsService(), _eam);
                ResponseHandler rr = new ResponseHandler(_eam.GetSettingsService(), _eam);
                var response = await rh.FinalizeAsync(finalizePreAuthRequest);
                PublishProgressUpdate("Processing finalize pre-authorization response");
                TransactionResponse transResp = rr.ProcessEFTResponse(response, finalizePreAuthRequest, TransactionType.FinalizePreAuth);
                // The EFT transaction id is copied from the original pre-auth onto the finalised
                // response before validation, so the result keeps the id of the authorisation it
                // completes.
                transResp.Ids.EFTTransactionId = finalizePreAuthRequest.OriginalIds.EFTTransactionId;
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                TransactionResponseValidationService.ValidateTransactionResponse(transResp, TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());
                return transResp;
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in FinalizePreAuthAsync: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not finalize the pre-auth", ex);
            }
        }

        public async Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"CancelPreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"VoidRequest: {voidRequest.ToString()}");
            try
            {
                // A pre-auth cancel is sent exactly as a void, with the same request, response
                // mapping and validation.
                return await VoidAsync(voidRequest); 
            }
            catch (EngineException e)
            {
                HandleError(e);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in CancelPreAuthAsync: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the pre-auth", ex);
            }
        }

        /// <summary>
        /// Only an EAException with TerminalNotFound, ConnectionInterupted or Unknown marks the
        /// connection Undefined; any other code or engine error leaves the status as it is.
        /// </summary>
        private void HandleError(EngineException e)
        {
            if (e is EAException ex)
            {
                switch (ex.ErrorCode)
                {
                    case EAException.EAErrorCode.TerminalNotFound:
                    case EAException.EAErrorCode.ConnectionInterupted:
                    case EAException.EAErrorCode.Unknown:
                        _eam.OnConnectionStatusChanged(ConnectionStatus.Undefined);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// A new GiftCardService sharing the same EAManagement is returned on every call.
        /// </summary>
        public IGiftCardService GetGiftCardService()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetGiftCardService");
            return new GiftCardService(_eam);
        }
    }
}
