/*
 * Drives card transactions against a payment terminal: each public operation builds a terminal
 * request through _eftRequestService, sends it with _dal.ProcessTransactionAsync and turns the
 * reply into a domain response through _eftResponseService, raising ProgressUpdate text around the
 * call. Purchases carrying token data go to _tokenEFT instead. Referenced refunds and voids also
 * register a pending task with _taskService before sending, and may then wait for a webhook
 * notification to complete it. The ServiceID of the latest terminal request is kept in
 * _lastServiceId so CancelAsync can address it, and concurrent operations share that one field.
 */
using Adyen.Model.TerminalApi.Message;
using System;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.EFT;
using System.Threading.Tasks;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using MelveDex.Plugin.AdyenCom.Switch.EFT.Token;
using MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver;
using SaleToPOIResponse = Adyen.Model.TerminalApi.SaleToPOIResponse;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT
{
    internal class EFTService 
    {
        private readonly DAL.IDAL _dal;

        private readonly IEftRequestService _eftRequestService;
        private readonly IEFTResponseService _eftResponseService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ITokenEFTService _tokenEFT;
        private readonly ISettingsService _settingsService;
        private readonly ITaskService _taskService;
        private readonly IValidationService _validationService;

        /// <summary>
        /// Raised with short status text, and also handed to _taskService during a webhook wait so
        /// that its waiting messages reach the same subscribers.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;
        /// <summary>
        /// Set from each built request's header by purchase, refund, void and both get-transaction
        /// methods, and read only by CancelAsync.
        /// </summary>
        private string _lastServiceId = string.Empty;

        internal EFTService(IPluginLogger pluginLogger,
                            DAL.IDAL dal,
                            IEftRequestService eftRequestService,
                            IEFTResponseService eftResponseService,
                            ITokenEFTService tokenEFT,
                            ITaskService taskService,
                            ISettingsService settingsService,
                            IValidationService validationService)
        {
            _dal = dal;
            _pluginLogger = pluginLogger;
            _eftRequestService = eftRequestService;
            _eftResponseService = eftResponseService;
            _tokenEFT = tokenEFT;
            _taskService = taskService;
            _settingsService = settingsService;
            _validationService = validationService;
        }



        public async System.Threading.Tasks.Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            
            PublishProgressUpdate("Sending purchase request");

            // A non-empty token value sends the whole purchase through the token service; no
            // terminal request is built, so _lastServiceId keeps its previous value.
            if (!string.IsNullOrEmpty(purchaseRequest.TokenData.Value))
            {
                return await _tokenEFT.TokenPurchaseAsync(purchaseRequest);
            }
            
            SaleToPOIRequest adyenRequest = _eftRequestService.ConstructPaymentRequest(purchaseRequest);
            // Recorded before sending, so a CancelAsync issued while this call still awaits the
            // terminal can reference this request.
            _lastServiceId = adyenRequest.MessageHeader.ServiceID;
            SaleToPOIResponse response = await _dal.ProcessTransactionAsync(adyenRequest);

            PublishProgressUpdate("Received purchase response");

            return _eftResponseService.ConstructTransactionResponse(response, TransactionType.Purchase, purchaseRequest);
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            
            PublishProgressUpdate("Sending refund request");
    
            SaleToPOIRequest adyenRequest = _eftRequestService.ConstructRefundRequest(refundRequest);
            // Stored before the branch, so both the referenced and the plain refund paths can be
            // cancelled.
            _lastServiceId = adyenRequest.MessageHeader.ServiceID;
            
            // When AllowReferencedRefund is set, a referenced refund proceeds with only a warning;
            // otherwise the validation service checks webhook availability first.
            if (_eftRequestService.IsReferencedRefundRequest(refundRequest))
            {
                if (_settingsService.GetValueBool(SettingType.AllowReferencedRefund))
                {
                    _pluginLogger.Log(LoggingLevel.WARNING, "Processing referenced refund without webhooks. This is NOT recommended.");
                }
                else
                {
                    _validationService.ThrowErrorIfWebhookNotEnabled("Referenced refund");
                }

                return await ReferencedRefundAsync(refundRequest, adyenRequest, TransactionType.Refund);
            }
            
            SaleToPOIResponse response = await _dal.ProcessTransactionAsync(adyenRequest);

            PublishProgressUpdate("Received refund response");
            
            return _eftResponseService.ConstructTransactionResponse(response, TransactionType.Refund, refundRequest);
        }
        
        /// <summary>
        /// Serves both referenced refunds and voids. Registering the transaction id before sending
        /// means a notification arriving right after the terminal reply can already be matched.
        /// </summary>
        internal async Task<TransactionResponse> ReferencedRefundAsync(BaseRequest baseRequest, SaleToPOIRequest adyenRequest, TransactionType transactionType)
        {
            _taskService.StartTransactionTask(baseRequest.TransactionId);

            var initialResponse = await _dal.ProcessTransactionAsync(adyenRequest);

            // Returns at once when the terminal reply is not a success, or for any void while
            // WebhooksEnabled is false, even if that void's reply succeeded.
            if(!_eftResponseService.IsReferencedRefundRequestSuccessful(initialResponse) ||
               (!_settingsService.GetValueBool(SettingType.WebhooksEnabled) && transactionType == TransactionType.Void))
            {
                // Completing the task with null ends the wait state, so IsTaskRunning turns false
                // and webhook display messages are published again.
                _taskService.SetTransactionTaskResult(null);
                return _eftResponseService.ConstructTransactionResponse(initialResponse, transactionType, baseRequest);
            }

            var webhookResponse = await _taskService.WaitForTransactionTaskAsync(TransactionType.Refund, ProgressUpdate);

            // Null means the configured timeout passed before a matching notification arrived, and
            // the result is then built from the terminal reply alone.
            if(webhookResponse is null)
            {
                return _eftResponseService.ConstructTimedOutReferencedRefundResponse(baseRequest, initialResponse, transactionType);
            }
            
            return _eftResponseService.ConstructTransactionResponse(webhookResponse, initialResponse, transactionType, baseRequest);
        }

        public async System.Threading.Tasks.Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            
            PublishProgressUpdate("Sending void request");
            
            SaleToPOIRequest adyenRequest  = _eftRequestService.ConstructVoidRequest(voidRequest);
            _lastServiceId = adyenRequest.MessageHeader.ServiceID;
            return await ReferencedRefundAsync(voidRequest, adyenRequest, TransactionType.Void);
        }



        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            SaleToPOIRequest adyenRequest = _eftRequestService.ConstructGetTransactionRequest();

            SaleToPOIResponse response = await _dal.ProcessTransactionAsync(adyenRequest);
            _lastServiceId = adyenRequest.MessageHeader.ServiceID;

            PublishProgressUpdate("Received get transaction response");

            return _eftResponseService.ConstructStatusResponse(response);
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            PublishProgressUpdate("Sending get raw last transaction request");

            SaleToPOIRequest adyenRequest = _eftRequestService.ConstructGetTransactionRequest();

            _lastServiceId = adyenRequest.MessageHeader.ServiceID;

            SaleToPOIResponse response = await _dal.ProcessTransactionAsync(adyenRequest);

            PublishProgressUpdate("Received get raw last transaction response");

            // Returns the reply's ToString text rather than a mapped response.
            return response.ToString();
        }


        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelAsync()");
            
            PublishProgressUpdate("Sending cancel request");
            
            // Targets whichever request last set _lastServiceId.
            SaleToPOIRequest adyenRequest  = _eftRequestService.ConstructCancelRequest(_lastServiceId);
            await _dal.ProcessTransactionAsync(adyenRequest);

            PublishProgressUpdate("Received cancel response");
        }

        #region private methods

        private void PublishProgressUpdate(string message)
        {
            // With no subscribers, nothing is raised.
            ProgressUpdate?.Invoke(message);
        }

        #endregion
    }
}
