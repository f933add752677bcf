/*
 * Exposes the payment operations to the host and reports every optional payment feature as
 * unsupported. Each transaction call takes the same path: log, validate the incoming request,
 * build new request and response handlers from the shared settings and logger, let EFTService run
 * the exchange over the Dal, check the returned TransactionResponse against the expected type, and
 * return it. Report calls skip both validation steps. Errors follow one rule throughout: an
 * EngineException passes through untouched, and any other exception is logged and rethrown as an
 * EFTException with code Unknown, with the original as the inner exception.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using System;
    using System.Threading.Tasks;

    using MelveDex.Core;
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;

    public class EFT: IEFT, IPayFeatureFlag, IPED, IMidDay, IEndOfDay
    {
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IDal _dal;

        /// <summary>
        /// Raised only through PublishProgressUpdate.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Every feature flag below is a constant false, and this object is passed to the
        /// validation services along with each request and response.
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

        public bool IsReferencedRefund => false;

        public bool IsStandaloneRefund => false;

        public bool IsVoidAny => false;

        public bool IsProductLevelBlocking => false;

        public bool IsVoucher => false;

        public bool IsReceiptInResponse => false;

        public bool IsVoidHandledAsRefund => false;

        public bool IsForceFlagPossible => false;

        public bool IsInstallmentFromPOS => false;

        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Only code in this assembly can construct an EFT. EAManagement.GetEFT passes its shared
        /// Dal, settings service and logger, and the EFTService built here wraps the same Dal.
        /// </summary>
        internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            this._pluginLogger = pluginLogger;
            this._settingsService = settingsService;
            this._dal = dal;
            this._eftService = new EFTService(dal);
        }

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");

            try
            {
                // If validation throws, no handler is created and EFTService is not called.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, this._pluginLogger.GetLogHandle());

                // Handlers are made anew for each call and hold only the shared settings service
                // and logger, so no state carries from one transaction to the next through them.
                IRequestHandler requestHandler = new RequestHandler(this._settingsService, this._pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(this._settingsService, this._pluginLogger);

                // Awaited, so a failure inside EFTService lands in this method's catch blocks.
                TransactionResponse response =
                    await this._eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);

                // The response is checked against TransactionType.Purchase, the type this method
                // requested, before it is returned.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, this._pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, $"Purchase exception: {exception}");

                // Any failure that is not an EngineException, whether from the handlers, the Dal
                // or the response check, reaches the caller as this EFTException wrapping the
                // original.
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete the purchase", exception);
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");

            try
            {
                // Same flow as PurchaseAsync, with refund validation and TransactionType.Refund
                // for the response check.
                RequestValidationService.ValidateRefundRequest(refundRequest, this, this._pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(this._settingsService, this._pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(this._settingsService, this._pluginLogger);

                TransactionResponse response =
                    await this._eftService.RefundAsync(refundRequest, requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, this._pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, $"Refund exception: {exception}");

                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete the refund", exception);
            }
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");

            try
            {
                // Same flow as PurchaseAsync, with void validation and TransactionType.Void for
                // the response check.
                RequestValidationService.ValidateVoidRequest(voidRequest, this, this._pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(this._settingsService, this._pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(this._settingsService, this._pluginLogger);

                TransactionResponse response =
                    await this._eftService.VoidAsync(voidRequest, requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, this._pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, $"Void exception: {exception}");

                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not void the transaction", exception);
            }
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            try
            {
                // There is no request to validate here; only the response is checked.
                IRequestHandler requestHandler = new RequestHandler(this._settingsService, this._pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(this._settingsService, this._pluginLogger);

                TransactionResponse response = await this._eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                // The expected type is read from the response itself because the last transaction
                // may be of any type. A null response fails on this read and surfaces as an
                // EFTException.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, this._pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, $"Get last transaction exception: {exception}");

                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not get last transaction", exception);
            }
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(this._settingsService, this._pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(this._settingsService, this._pluginLogger);

                // Runs the same last-transaction query and check as GetLastTransactionAsync, but
                // returns the response's ToString text instead of the object.
                TransactionResponse response = await this._eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this,
                    this._pluginLogger.GetLogHandle());

                return response.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, $"Get last raw transaction exception: {exception}");

                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not get last raw transaction data", exception);
            }
        }

        public async Task<ReportResponse> XReportAsync(ReportRequest reportRequest)
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(this._settingsService, this._pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(this._settingsService, this._pluginLogger);

                // Neither the report request nor the ReportResponse is validated, and EFTService
                // returns a new ReportResponse without using the Dal.
                return await this._eftService.XReportAsync(reportRequest, requestHandler, responseHandler);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, $"XReport Exception: {exception}");

                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete X-report", exception);
            }
        }

        public async Task<ReportResponse> ZReportAsync(ReportRequest reportRequest)
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(this._settingsService, this._pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(this._settingsService, this._pluginLogger);

                // Follows the same path as XReportAsync, delegating to EFTService.ZReportAsync.
                return await this._eftService.ZReportAsync(reportRequest, requestHandler, responseHandler);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this._pluginLogger.Log(LoggingLevel.ERROR, $"XReport Exception: {exception}");

                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete X-report", exception);
            }
        }

        /// <summary>
        /// Logs the message and then raises ProgressUpdate; the null-conditional call skips the
        /// raise when no handler is subscribed.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            this._pluginLogger.Log(LoggingLevel.INFO, "PublishProgressUpdate(): Message=" + message);

            this.ProgressUpdate?.Invoke(message);
        }
    }
}
