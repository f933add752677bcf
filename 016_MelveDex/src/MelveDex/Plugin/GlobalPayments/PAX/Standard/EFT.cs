using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.GlobalPayments.PAX.Standard
{
    /// <summary>
    /// The EFT class handles all EFT payment methods.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IGetTransaction, ISession
    {
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// These flags tell the host which features the terminal handles; here tips are taken on
        /// the terminal, refunds may be referenced or standalone, and any transaction may be
        /// voided.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => true;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoidAny => true;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => false;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        public event EFTProgressUpdate ProgressUpdate;

        public EFT(EAManagement eam)
        {
            this.eam = eam;
            // Shares the parent's logger, so a log service set on EAManagement also covers EFT
            // output.
            this._pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// The PurchaseAsync() method handles a purchase from start to finish.
        /// </summary>
        /// <param name="purchaseRequest">A purchase request with an amounts object, merchant reference and timeout.</param>
        /// <returns>Returns a transaction response which is the result of the transaction.</returns>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " + purchaseRequest.ToString());

            try
            {
                PublishProgressUpdate("Processing purchase request");

                // The setting is written to a static field on RequestHandler before each request,
                // so it is read afresh for every call and applies to all EFT instances.
                RequestHandler.UseUniquePOSId = eam.GetSettingsService().GetValueBool(SettingType.UseUniquePOSID);
                // Assumes a session is open; this method does not connect, so StartSessionAsync
                // must have run first.
                string response = await eam.DAL.SendAndReceive(RequestHandler.CreatePurchaseRequest(purchaseRequest, eam.GetSettingsService().GetValueString(SettingType.MerchantID),
                    eam.GetSettingsService().GetValueString(SettingType.Secret), _pluginLogger));

                PublishProgressUpdate("Processing purchase response");

                // The request is passed along with the response so the result can be matched to
                // the purchase that was sent.
                var transactionResponse = ResponseHandler.ProcessTransactionResponse(response, _pluginLogger, purchaseRequest);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        /// <summary>
        /// The RefundAsync() method handles a refund from start to finish. 
        /// </summary>
        /// <param name="refundRequest">A refund request with an amounts object and a merchant reference.</param>
        /// <returns>Returns a transaction response which is the result of the transaction.</returns>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundRequest: " + refundRequest.ToString());

            try
            {
                PublishProgressUpdate("Processing refund request");

                // Refreshed before every request, as in PurchaseAsync.
                RequestHandler.UseUniquePOSId = eam.GetSettingsService().GetValueBool(SettingType.UseUniquePOSID);
                string response = await eam.DAL.SendAndReceive(RequestHandler
                    .CreateRefundRequest(refundRequest, eam.GetSettingsService().GetValueString(SettingType.MerchantID),
                    eam.GetSettingsService().GetValueString(SettingType.Secret), _pluginLogger));

                PublishProgressUpdate("Processing refund response");

                // Validation uses TransactionType.Refund, so a reply of another type is checked
                // against refund rules.
                var transactionResponse = ResponseHandler.ProcessTransactionResponse(response, _pluginLogger, refundRequest);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        /// <summary>
        /// The VoidAsync() method handles a void from start to finish.
        /// </summary>
        /// <param name="voidRequest">A void request.</param>
        /// <returns>Returns a transaction response which is the result of the transaction.</returns>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidRequest: " + voidRequest.ToString());

            try
            {
                PublishProgressUpdate("Processing void request");

                // Refreshed before every request, as in PurchaseAsync.
                RequestHandler.UseUniquePOSId = eam.GetSettingsService().GetValueBool(SettingType.UseUniquePOSID);
                string response = await eam.DAL.SendAndReceive(RequestHandler
                    .CreateVoidRequest(voidRequest, eam.GetSettingsService().GetValueString(SettingType.MerchantID),
                    eam.GetSettingsService().GetValueString(SettingType.Secret), _pluginLogger));

                PublishProgressUpdate("Processing void response");

                // Validation uses TransactionType.Void, so a reply of another type is checked
                // against void rules.
                var transactionResponse = ResponseHandler.ProcessTransactionResponse(response, _pluginLogger, voidRequest);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        /// <summary>
        /// The GetTransactionAsync() method tries to find the transaction with the given id's. 
        /// </summary>
        /// <param name="transactionIdentification">An object with possible transaction identifications.</param>
        /// <returns>Returns the transaction response with the requested transaction, if that is possible.</returns>
        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification transactionIdentification)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "Transaction Id's: " + transactionIdentification.ToString());

            try
            {
                PublishProgressUpdate("Getting transaction");

                // Refreshed before every request, as in PurchaseAsync.
                RequestHandler.UseUniquePOSId = eam.GetSettingsService().GetValueBool(SettingType.UseUniquePOSID);
                string response = await eam.DAL.SendAndReceive(RequestHandler
                    .CreateGetTransactionRequest(transactionIdentification, eam.GetSettingsService().GetValueString(SettingType.MerchantID),
                    eam.GetSettingsService().GetValueString(SettingType.Secret), _pluginLogger));

                // No request is passed, because a lookup has no outgoing transaction to match;
                // validation therefore uses the type the response reports.
                var transactionResponse = ResponseHandler.ProcessTransactionResponse(response, _pluginLogger);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransactoin: " + ex.Message + "\n" + transactionIdentification.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", ex);
            }
        }

        /// <summary>
        /// The GetRawTransactionAsync() method tries to find the transaction with the given id's. 
        /// </summary>
        /// <param name="transactionIdentification">An object with possible transaction identifications.</param>
        /// <returns>Returns the transaction response in raw format with the requested transaction, if that is possible.</returns>
        public async Task<string> GetRawTransactionAsync(TransactionIdentification transactionIdentification)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "Transaction Id's: " + transactionIdentification.ToString());

            try
            {
                PublishProgressUpdate("Getting transaction");

                // Refreshed before every request, as in PurchaseAsync.
                RequestHandler.UseUniquePOSId = eam.GetSettingsService().GetValueBool(SettingType.UseUniquePOSID);
                string response = await eam.DAL.SendAndReceive(RequestHandler
                    .CreateGetTransactionRequest(transactionIdentification, eam.GetSettingsService().GetValueString(SettingType.MerchantID),
                    eam.GetSettingsService().GetValueString(SettingType.Secret), _pluginLogger));

                // The response is parsed and validated before being turned into a string, so
                // invalid data fails here rather than reaching the caller.
                var transactionResponse = ResponseHandler.ProcessTransactionResponse(response, _pluginLogger);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                return transactionResponse.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransactoin: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the raw transaction data", ex);
            }
        }

        /// <summary>
        /// The GetLastTransactionAsync() method tries to find the last finished transaction. 
        /// </summary>
        /// <returns>Returns the transaction response with the requested transaction, if that is possible.</returns>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            try
            {
                PublishProgressUpdate("Getting last transaction");

                // The last-transaction request takes no logger and does not refresh
                // UseUniquePOSId, so it uses whatever value the previous request left.
                string response = await eam.DAL.SendAndReceive(RequestHandler
                    .CreateGetLastTransactionRequest(eam.GetSettingsService().GetValueString(SettingType.MerchantID),
                    eam.GetSettingsService().GetValueString(SettingType.Secret)));

                // The response type is not known ahead of time, so validation uses the type the
                // terminal reports.
                var transactionResponse = ResponseHandler.ProcessTransactionResponse(response, _pluginLogger);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransactoin: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }

        /// <summary>
        /// The GetLastRawTransactionDataAsync() method tries to find the last finished transaction. 
        /// </summary>
        /// <returns>Returns the transaction response in raw format with the requested transaction, if that is possible.</returns>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");

            try
            {
                PublishProgressUpdate("Getting last transaction");

                // Same request as GetLastTransactionAsync, but the parsed result is returned as a
                // string.
                string response = await eam.DAL.SendAndReceive(RequestHandler.CreateGetLastTransactionRequest(eam.GetSettingsService().GetValueString(SettingType.MerchantID),
                    eam.GetSettingsService().GetValueString(SettingType.Secret)));

                var transactionResponse = ResponseHandler.ProcessTransactionResponse(response, _pluginLogger);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                return transactionResponse.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransactoin: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }

        /// <summary>
        /// The StartSessionAsync() method starts the EFT session.
        /// </summary>
        /// <param name="transactionId">Unique id for the transaction.</param>
        /// <returns>Returns a session response that shows the result.</returns>
        public async Task<SessionResponse> StartSessionAsync(string transactionId)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartSessionAsync()");
            try
            {
                PublishProgressUpdate("Starting session");

                // A failed connection does not escape; it is logged and reported as StartingSessionUnsuccessful.
                await eam.ConnectAsync();

                return SessionResponse.Success;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in StartSession: " + ex);
            }
            return SessionResponse.StartingSessionUnsuccessful;
        }

        /// <summary>
        /// The FinishSessionAsync() method stops the EFT session.
        /// </summary>
        /// <returns>Returns a session response that shows the result.</returns>
        public async Task<SessionResponse> FinishSessionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "FinishSessionAsync()");
            try
            {
                PublishProgressUpdate("Finishing session");

                // Close errors are logged and reported as FinishSessionUnsuccessful rather than thrown.
                await eam.DAL.CloseAsync();

                return SessionResponse.Success;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in FinishSession: " + ex);
            }
            return SessionResponse.FinishSessionUnsuccessful;
        }

        /// <summary>
        /// Called when we want to publish progress updates.
        /// </summary>
        /// <param name="message">The message to display on the payment screen.</param>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, string.Format("{0}: Message={1}", "PublishProgressUpdate()", message));

            // Trigger the event on our subscribers.
            ProgressUpdate?.Invoke(message);
        }
    }
}
