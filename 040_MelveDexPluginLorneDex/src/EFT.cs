/*
 * Carries out payment operations on the terminal through the owning EAManagement's DAL. Each
 * transaction or report method builds a request with a fresh RequestHandler from the current
 * settings, connects, sends the request and waits for a valid message. The message is then turned
 * into a result by ResponseHandler using DAL.ReceiptLineWidth. The connection is always closed in
 * a finally block. EngineException passes through unchanged, and any other exception is logged as
 * FATAL and wrapped in an EFTException with code Unknown.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.LorneDex
{
    /// <summary>
    /// Every EFT made by one EAManagement shares its DAL, so each operation opens and closes that
    /// connection within a single call.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IVerification, IReport
    {
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Fixed capability flags. This object is passed to TransactionResponseValidationService,
        /// so the validator can see these values.
        /// </summary>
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

        /// <summary>
        /// Referenced and standalone refunds and void of any transaction are reported as supported,
        /// and receipts are reported as part of the response.
        /// </summary>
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

        /// <summary>
        /// Raised only through PublishProgressUpdate.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        public EFT(EAManagement eam)
        {
            _eam = eam;
            // Takes the EAManagement's shared logger so plugin, DAL and EFT output all goes
            // through the same Logger.
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Sequence: build request, connect, send, receive, convert, validate, return; the finally
        /// block closes the DAL on success and on every exception path.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseRequest: " + purchaseRequest.ToString());

            try
            {
                // A RequestHandler is created per call from the settings service, so each request
                // is built from the settings as they are at that moment.
                var requestHandler = new RequestHandler(_eam.GetSettingsService());
                // The request is built before ConnectAsync, so a build failure never opens a
                // connection, but the finally block still calls Close.
                var requestObject = requestHandler.CreatePurchaseRequest(purchaseRequest);
                await _eam.DAL.ConnectAsync();

                await _eam.DAL.SendAsync(requestObject);
                // The original request is passed along with the raw message so the response can be
                // built against it, and receipts are formatted to the DAL's line width.
                var response = ResponseHandler.ProcessTransactionResponse(await _eam.DAL.ReceiveValidMessageAsync(), purchaseRequest, _eam.DAL.ReceiptLineWidth);
                TransactionResponseValidationService.ValidateTransactionResponse(
                    response,
                    TransactionType.Purchase,
                    this,
                    _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in purchase: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
            finally
            {
                await _eam.DAL.Close();
            }      
        }

        /// <summary>
        /// Same connect, send, receive, validate and close sequence as PurchaseAsync, using the
        /// refund request and TransactionType.Refund for validation.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "RefundRequest: " + refundRequest.ToString());

            try
            {
                var requestHandler = new RequestHandler(_eam.GetSettingsService());
                var requestObject = requestHandler.CreateRefundRequest(refundRequest);
                await _eam.DAL.ConnectAsync();

                await _eam.DAL.SendAsync(requestObject);
                var response = ResponseHandler.ProcessTransactionResponse(await _eam.DAL.ReceiveValidMessageAsync(), refundRequest, _eam.DAL.ReceiptLineWidth);
                TransactionResponseValidationService.ValidateTransactionResponse(
                    response,
                    TransactionType.Refund,
                    this,
                    _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in refund: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
            finally 
            {
                await _eam.DAL.Close();
            }
        }

        /// <summary>
        /// Same sequence as PurchaseAsync, using the void request and TransactionType.Void for
        /// validation.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "VoidRequest: " + voidRequest.ToString());

            try
            {
                var requestHandler = new RequestHandler(_eam.GetSettingsService());
                var requestObject = requestHandler.CreateVoidRequest(voidRequest);
                await _eam.DAL.ConnectAsync();

                await _eam.DAL.SendAsync(requestObject);
                var response = ResponseHandler.ProcessTransactionResponse(await _eam.DAL.ReceiveValidMessageAsync(), voidRequest, _eam.DAL.ReceiptLineWidth);
                TransactionResponseValidationService.ValidateTransactionResponse(
                    response,
                    TransactionType.Void,
                    this,
                    _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in void: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
            finally
            {
                await _eam.DAL.Close();
            }
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            try
            {
                var requestHandler = new RequestHandler(_eam.GetSettingsService());
                var requestObject = requestHandler.CreateGetLastTransactionRequest();
                await _eam.DAL.ConnectAsync();

                await _eam.DAL.SendAsync(requestObject);
                var raw = await _eam.DAL.ReceiveValidMessageAsync();
                // There is no caller request to pair with the response, so an empty BaseRequest is
                // passed, and validation uses TransactionType.Unknown.
                var request = new BaseRequest();
                var response = ResponseHandler.ProcessTransactionResponse(raw, request, _eam.DAL.ReceiptLineWidth);
                TransactionResponseValidationService.ValidateTransactionResponse(
                    response,
                    TransactionType.Unknown,
                    this,
                    _pluginLogger.GetLogHandle()); 
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in GetLastTransaction: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
            finally
            {
                await _eam.DAL.Close();
            }
        }

        /// <summary>
        /// Does not contact the terminal; the result is an empty string.
        /// </summary>
        public Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            try
            {
                return Task.Run(() => string.Empty);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in GetLastRawTransactionData: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        /// <summary>
        /// Logs the message, then raises ProgressUpdate if anything is subscribed.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(PublishProgressUpdate)}(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }
        
        /// <summary>
        /// Does not contact the terminal; it validates and returns a new, empty TransactionResponse
        /// with TransactionType.Unknown. A null list fails in the foreach and is reported as an
        /// EFTException without an inner exception.
        /// </summary>
        public Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VerifyAsync()");
            try
            {
                foreach (var verification in verifications)
                {
                }

                var response = new TransactionResponse();
                TransactionResponseValidationService.ValidateTransactionResponse(
                    response,
                    TransactionType.Unknown,
                    this,
                    _pluginLogger.GetLogHandle());
                return Task.Run(() => response);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Verification Error: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification");
            }
           
        }

        /// <summary>
        /// Uses the same connection sequence as the transactions, but the raw message is converted
        /// only into the report's Receipt, and no response validation is run.
        /// </summary>
        public async Task<ReportResponse> XReportAsync() 
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");

            try
            {
                var requestHandler = new RequestHandler(_eam.GetSettingsService());
                var requestObject = requestHandler.CreateXReportRequest();
                await _eam.DAL.ConnectAsync();

                await _eam.DAL.SendAsync(requestObject);
                var raw = await _eam.DAL.ReceiveValidMessageAsync();
                var response = new ReportResponse();
                response.Receipt = ResponseHandler.ProcessReportResponse(raw, _eam.DAL.ReceiptLineWidth);
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "XReport Error: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", e);
            }
            finally
            {
                await _eam.DAL.Close();
            }
        }

        /// <summary>
        /// Same as XReportAsync, but the request comes from CreateZReportRequest.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetZReportAsync()");

            try
            {
                var requestHandler = new RequestHandler(_eam.GetSettingsService());
                var requestObject = requestHandler.CreateZReportRequest();
                await _eam.DAL.ConnectAsync();

                await _eam.DAL.SendAsync(requestObject);
                var raw = await _eam.DAL.ReceiveValidMessageAsync();
                var response = new ReportResponse();
                response.Receipt = ResponseHandler.ProcessReportResponse(raw, _eam.DAL.ReceiptLineWidth);
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "ZReport Error: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
            finally
            {
                await _eam.DAL.Close();
            }
        }
    }
}
