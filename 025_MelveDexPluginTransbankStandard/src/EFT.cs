using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Transbank.Standard
{
    /// <summary>
    /// Implements the structure and function needed to support the MelveDex Engine on a given plugin instance.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport
    {
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Sets the interface to cashback from the POS
        /// </summary>
        public bool IsCashbackFromPOS { get => false; }
        ///<inheritdoc/>
        public bool IsCashbackOnTerminal { get => false; }
        ///<inheritdoc/>
        public bool IsTipFromPOS { get => true; }
        ///<inheritdoc/>
        public bool IsTipOnTerminal { get => false; }
        ///<inheritdoc/>
        public bool IsSurchargeFromPOS { get => false; }
        ///<inheritdoc/>
        public bool IsTaxFromPOS { get => false; }
        ///<inheritdoc/>
        public bool IsManualEntryFromPOS { get => false; }
        ///<inheritdoc/>
        public bool IsMOTOFromPOS { get => false; }
        ///<inheritdoc/>
        public bool IsTokenInResponse { get => false; }
        ///<inheritdoc/>
        public bool IsTokenEFT { get => false; }
        ///<inheritdoc/>
        public bool IsReferencedRefund { get => true; }
        ///<inheritdoc/>
        public bool IsStandaloneRefund { get => false; }
        ///<inheritdoc/>
        public bool IsVoidAny { get => false; }
        ///<inheritdoc/>
        public bool IsProductLevelBlocking { get => false; }
        ///<inheritdoc/>
        public bool IsVoucher { get => false; }
        ///<inheritdoc/>
        public bool IsReceiptInResponse { get => true; }
        ///<inheritdoc/>
        public bool IsVoidHandledAsRefund { get => true; }
        ///<inheritdoc/>
        public bool IsForceFlagPossible { get => false; }
        ///<inheritdoc/>
        public bool IsInstallmentFromPOS { get => false; }
        ///<inheritdoc/>
        public bool IsInstallmentFromPED { get => true; }

        /// <summary>
        /// Event to show progress updates to the POS.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        ///<inheritdoc/>
        public EFT(EAManagement eam)
        {
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        ///<inheritdoc/>
        public Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            // The request is logged at INFO level through its own ToString before it is validated.
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseRequest: " + purchaseRequest.ToString());

            try
            {
                // The try block only covers creating the task. Exceptions thrown inside the lambda
                // fault the returned task as they are, without being wrapped in EFTException.
                return Task.Run(() =>
                {
                    // Validate the request, by ignoring the returned value we only verify that that there are no exceptions.
                    RequestValidation.ValidateRequest(purchaseRequest, this._eam.DAL, this._pluginLogger);

                    // Send the purchase request to Transbank and process the response.
                    var transbankResponse = this._eam.DAL.SendAndReceive(purchaseRequest);

                    // MelveDex Engine listens to the ProgressUpdate event in order for the POS to give the cashier feedback about progress during a transaction.
                    if (!string.IsNullOrEmpty(transbankResponse.SPDHData.MensajeRespuesta))
                    {
                        // The progress event is raised only after the terminal has already
                        // replied, so the cashier sees the terminal message after the exchange
                        // rather than while it runs.
                        PublishProgressUpdate(transbankResponse.SPDHData.MensajeRespuesta);
                    }

                    // Convert the Transbank response to a Transaction response that can be processed by the engine.
                    var response = ResponseHandler.ProcessTransactionResponse(transbankResponse, purchaseRequest, this._pluginLogger);

                    // Ensure the response fields with a 'M' or 'O' is filled
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, this._pluginLogger.GetLogHandle());

                    return response;
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        ///<inheritdoc/>
        public Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, "RefundRequest: " + refundRequest.ToString());

            try
            {
                return Task.Run(() =>
                {
                    // Validating TransactionId, by ignoring the returned value we only verify that that there are no exceptions.
                    RequestValidation.ValidateRequest(refundRequest, this._eam.DAL, this._pluginLogger);

                    // Send the refund request to Transbank and process the response.
                    var transbankResponse = this._eam.DAL.SendAndReceive(refundRequest);

                    // MelveDex Engine listens to the ProgressUpdate event in order for the POS to give the cashier feedback about progress during a transaction.
                    if (!string.IsNullOrEmpty(transbankResponse.SPDHData.MensajeRespuesta))
                    {
                        PublishProgressUpdate(transbankResponse.SPDHData.MensajeRespuesta);
                    }

                    // Convert the Transbank response to a Transaction response that can be processed by the engine.
                    var response = ResponseHandler.ProcessTransactionResponse(transbankResponse, refundRequest, this._pluginLogger);

                    // Ensure the response fields with a 'M' or 'O' is filled
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, this._pluginLogger.GetLogHandle());

                    return response;
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        ///<inheritdoc/>
        public Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, "VoidRequest: " + voidRequest.ToString());

            try
            {
                return Task.Run(() =>
                {
                    // Validate the request, by ignoring the returned value we only verify that that there are no exceptions.
                    RequestValidation.ValidateRequest(voidRequest, this._eam.DAL, this._pluginLogger);

                    // Send the void request to Transbank and process the response.
                    var transbankResponse = this._eam.DAL.SendAndReceive(voidRequest);

                    // MelveDex Engine listens to the ProgressUpdate event in order for the POS to give the cashier feedback about progress during a transaction.
                    if (!string.IsNullOrEmpty(transbankResponse.SPDHData.MensajeRespuesta))
                    {
                        PublishProgressUpdate(transbankResponse.SPDHData.MensajeRespuesta);
                    }

                    // Convert the Transbank response to a Transaction response that can be processed by the engine.
                    var response = ResponseHandler.ProcessTransactionResponse(transbankResponse, voidRequest, this._pluginLogger);

                    // Ensure the response fields with a 'M' or 'O' is filled
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, this._pluginLogger.GetLogHandle());

                    return response;
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        ///<inheritdoc/>
        public Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastTransactionAsync()");

            try
            {
                return Task.Run(() =>
                {
                    // Convert the Transbank response to a Transaction response that can be processed by the engine.
                    var response = ResponseHandler.ProcessLastTransactionResponse(this._eam.DAL.GetLastResponse(), this._pluginLogger);

                    // Ensure the response fields with a 'M' or 'O' is filled
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Unknown, this, this._pluginLogger.GetLogHandle());

                    return response;
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }

        ///<inheritdoc/>
        public Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");

            try
            {
                return Task.Run(() =>
                {
                    // Returns the JSON text of the stored TransbankResponse, so the fields marked
                    // [JsonIgnore] in SPDHData are missing.
                    return this._eam.DAL.GetLastResponse().ToString();
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }

        }

        private void PublishProgressUpdate(string message)
        {
            this._pluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(PublishProgressUpdate)}(): Message={message}");
            // Runs the subscribers synchronously on the task's worker thread.
            ProgressUpdate?.Invoke(message);
        }

        ///<inheritdoc/>
        // X reports are not supported by this plugin at this time.
        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetXReportAsync()");
            _pluginLogger.Log(LoggingLevel.ERROR, "X reports are not supported in the Transbank plugin");
            // Throws synchronously instead of returning a faulted task.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "X reports are not supported in the Transbank plugin");
        }

        ///<inheritdoc/>
        public Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetZReportAsync()");

            try
            {
                return Task.Run(() =>
                {
                    // FinalizeDay performs the end-of-day closing; its merchant voucher is the report.
                    var spdhData = this._eam.DAL.FinalizeDay();
                    var reportResponse = new ReportResponse();
                    if (spdhData.LineasVoucherComercio > 0)
                    {
                        reportResponse.Receipt = ResponseHandler.GetReceipt(spdhData.VoucherComercio, ReceiptType.ZReport, this._pluginLogger);
                    }
                    return reportResponse;
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, "Error in ZReportAsync: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", ex);
            }
        }
    }
}
