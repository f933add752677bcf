/*
 * Runs the four pre-auth operations end to end by pairing the request and response services with
 * the data-access layer. PreAuthAsync sends a terminal request and maps its direct reply.
 * Finalize, update and cancel each send a Checkout request and then wait on the task service for
 * the matching webhook. That task is started with the transaction id before the request is sent,
 * and awaited after the initial reply is logged. A null wait result yields a timed-out response
 * built from the initial reply, and every operation first runs the webhook-enabled check.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using System.Threading.Tasks;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.PreAuth
{
    internal class PreAuthService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly IDAL _dal;
        private readonly IPreAuthRequestService _preAuthRequestService;
        private readonly IPreAuthResponseService _preAuthResponseService;
        private readonly ITaskService _taskService;
        private readonly IValidationService _validationService;

        /// <summary>
        /// Raised through PublishProgressUpdate and also handed to each webhook wait, so
        /// subscribers hear progress reported by the task service as well.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        public PreAuthService(
            IPluginLogger pluginLogger,
            IDAL dal,
            IPreAuthRequestService preAuthRequestService,
            IPreAuthResponseService preAuthResponseService,
            ITaskService taskService,
            IValidationService validationService)
        {
            _pluginLogger = pluginLogger;
            _dal = dal;
            _preAuthRequestService = preAuthRequestService;
            _preAuthResponseService = preAuthResponseService;
            _taskService = taskService;
            _validationService = validationService;
        }
        
        /// <summary>
        /// The only call here that maps the terminal's reply directly, with no webhook wait; the
        /// webhook-enabled check still runs before anything is sent.
        /// </summary>
        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(PreAuth)}()");
            _validationService.ThrowErrorIfWebhookNotEnabled($"{nameof(PreAuth)}()");

            var request = _preAuthRequestService.ConstructPreAuthRequest(purchaseRequest);
            var result = await _dal.ProcessTransactionAsync(request);

            PublishProgressUpdate("Received PreAuth response");
            return _preAuthResponseService.ConstructPreAuthResponse(result, TransactionType.PreAuth, purchaseRequest);
        }
        
        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(FinalizePreAuthAsync)}()");
            _validationService.ThrowErrorIfWebhookNotEnabled($"{nameof(FinalizePreAuthAsync)}()");

            var (captureRequest, pspReference) = _preAuthRequestService.ConstructCaptureRequest(finalizePreAuthRequest);
            _pluginLogger.Log(LoggingLevel.DEBUG, captureRequest.ToString());

            // The task is started with this transaction's id before the capture is sent, ahead of
            // the wait below.
            _taskService.StartTransactionTask(finalizePreAuthRequest.TransactionId);

            var initialResponse = await _dal.ProcessFinalizePreAuthAsync(captureRequest, pspReference);
            _pluginLogger.Log(LoggingLevel.DEBUG, initialResponse.ToString());

            // A null result means no webhook arrived within the task service's limit; the initial
            // capture response then supplies the PSP reference for the timed-out result.
            var receivedWebhook = await _taskService.WaitForTransactionTaskAsync(TransactionType.FinalizePreAuth, ProgressUpdate);
            if (receivedWebhook == null)
            {
                return _preAuthResponseService.ConstructTimedOutFinalizePreAuthResponse(finalizePreAuthRequest, initialResponse);
            }

            return _preAuthResponseService.ProcessPreAuthResponse(receivedWebhook, finalizePreAuthRequest);
        }

        public async Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(UpdatePreAuthAsync)}()");
            _validationService.ThrowErrorIfWebhookNotEnabled($"{nameof(UpdatePreAuthAsync)}()");

            var (updateRequest, pspReference) = _preAuthRequestService.ConstructUpdatePreAuthRequest(purchaseRequest);
            _pluginLogger.Log(LoggingLevel.DEBUG, updateRequest.ToString());

            _taskService.StartTransactionTask(purchaseRequest.TransactionId);

            var initialResponse = await _dal.ProcessUpdatePreAuthAsync(updateRequest, pspReference);
            _pluginLogger.Log(LoggingLevel.DEBUG, initialResponse.ToString());

            var receivedWebhook = await _taskService.WaitForTransactionTaskAsync(TransactionType.UpdatePreAuth, ProgressUpdate);
            if (receivedWebhook == null)
            {
                return _preAuthResponseService.ConstructTimedOutUpdatePreAuthResponse(purchaseRequest, initialResponse);
            }

            return _preAuthResponseService.ProcessPreAuthResponse(receivedWebhook, purchaseRequest);
        }

        public async Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(CancelPreAuthAsync)}()");
            _validationService.ThrowErrorIfWebhookNotEnabled($"{nameof(CancelPreAuthAsync)}()");

            // The PSP reference is discarded here because the cancel request already carries it as
            // OriginalReference, and the DAL cancel call takes only the request.
            var (cancelPreAuthRequest, _) = _preAuthRequestService.ConstructCancelPreAuthRequest(voidRequest);
            _pluginLogger.Log(LoggingLevel.DEBUG, cancelPreAuthRequest.ToString());

            _taskService.StartTransactionTask(voidRequest.TransactionId);

            var initialResponse = await _dal.ProcessCancelPreAuthAsync(cancelPreAuthRequest);
            _pluginLogger.Log(LoggingLevel.DEBUG, initialResponse.ToString());

            var receivedWebhook = await _taskService.WaitForTransactionTaskAsync(TransactionType.CancelPreAuth, ProgressUpdate);
            if (receivedWebhook == null)
            {
                return _preAuthResponseService.ConstructTimedOutCancelPreAuthResponse(voidRequest, initialResponse);
            }

            return _preAuthResponseService.ProcessPreAuthResponse(receivedWebhook, voidRequest);
        }

        /// <summary>
        /// Does nothing when no one has subscribed to ProgressUpdate.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            ProgressUpdate?.Invoke(message);
        }
    }
}
