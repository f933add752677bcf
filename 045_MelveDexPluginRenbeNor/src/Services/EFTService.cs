/*
 * Runs one terminal operation per call. Each operation opens a new CommunicationService with
 * HandlePedMessages as its callback, builds the request through IRequestHandler, sends it and
 * awaits the reply through the data access layer, and maps the reply through IResponseHandler.
 * During a transaction, HandlePedMessages stores each device request's event args in EventArgs and
 * either records it or raises ProgressUpdate with cashier text. If the cashier's input was
 * requested, the connection is left open so VerifyAsync can send the answer and await the
 * follow-up on it. VerifyAsync therefore depends on an earlier call having left both a connection
 * and EventArgs in place.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RenbeNor.Contracts;
using MelveDex.Plugin.RenbeNor.DataAccessLayer;
using MelveDex.Plugin.RenbeNor.PluginLogger;
using MelveDex.Plugin.RenbeNor.RequestHandler;
using MelveDex.Plugin.RenbeNor.ResponseHandler;

namespace MelveDex.Plugin.RenbeNor.Services
{
    /// <summary>
    /// The EFT Service
    /// </summary>
    internal class EFTService
    {
        /// <summary>
        /// Handles progress updates
        /// </summary>
        public event EventHandler<string> ProgressUpdate;

        /// <summary>
        /// The TCP event args
        /// </summary>
        public TcpMessageHandlerEventArgs EventArgs;

        /// <summary>
        /// Carries outgoing requests and awaited replies and receives receipts and verification
        /// state from the device-message handling.
        /// </summary>
        private readonly IDal _dal;

        /// <summary>
        /// Passed to each new CommunicationService and ResponseHandler, and used for the trace
        /// entry on each terminal message.
        /// </summary>
        private readonly IPluginLogger _pluginLogger;

        /// <summary>
        /// Passed on to each CommunicationService and to the ResponseHandler created for terminal
        /// messages.
        /// </summary>
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Replaced by every operation except VerifyAsync, which reuses the connection the previous
        /// operation left open.
        /// </summary>
        private CommunicationService _communicationService;

        internal EFTService(IDal dal, IPluginLogger logger, ISettingsService settingsService)
        {
            _dal = dal;
            _pluginLogger = logger;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Purchases the asynchronous.
        /// </summary>
        /// <param name="purchaseRequest">The purchase request.</param>
        /// <param name="requestHandler">The request handler.</param>
        /// <param name="responseHandler">The response handler.</param>
        /// <returns>A task that returns the transaction result.</returns>
        internal async Task<TransactionResponse> PurchaseAsync(
            PurchaseRequest purchaseRequest,
            IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            try
            {
                // A new connection is created for each operation, with HandlePedMessages attached
                // so terminal requests arriving before the final reply are answered.
                _communicationService = new CommunicationService(_pluginLogger, _settingsService, _dal, HandlePedMessages);
                _communicationService.ConnectToServer();
                var serverRequest = requestHandler.CreatePurchaseRequest(purchaseRequest);
                var messageResponse =
                    await _dal.SendAndReceiveAsync<CardServiceRequest>(serverRequest);
                // The reply is cast to CardServiceResponse, so any other message type raises an
                // InvalidCastException inside the try block, and the finally block still runs.
                return responseHandler.ProcessPurchaseResponse((CardServiceResponse)messageResponse, purchaseRequest);
            }
            finally
            {
                // If the last terminal message asked for cashier input, the connection stays open
                // for VerifyAsync; otherwise it is closed whether the call succeeded or threw.
                if (EventArgs == null || !EventArgs.NeedCashierInput)
                {
                    _communicationService.DisconnectFromServer();
                }
            }
        }

        /// <summary>
        /// Refund operation
        /// </summary>
        /// <param name="refundRequest">Request object</param>
        /// <param name="requestHandler">The request handler.</param>
        /// <param name="responseHandler">The response handler.</param>
        /// <returns>transaction result.</returns>
        internal async Task<TransactionResponse> RefundAsync(
            RefundRequest refundRequest,
            IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            try
            {
                _communicationService = new CommunicationService(_pluginLogger, _settingsService, _dal, HandlePedMessages);
                _communicationService.ConnectToServer();
                var serverRequest = requestHandler.CreateRefundRequest(refundRequest);
                var response = await _dal.SendAndReceiveAsync<CardServiceRequest>(serverRequest);
                return responseHandler.ProcessRefundResponse((CardServiceResponse)response, refundRequest);
            }
            finally
            {
                if (EventArgs == null || !EventArgs.NeedCashierInput)
                {
                    _communicationService.DisconnectFromServer();
                }
            }
        }

        /// <summary>
        /// Void operation
        /// </summary>
        /// <param name="voidRequest">Request object</param>
        /// <param name="requestHandler">The request handler.</param>
        /// <param name="responseHandler">The response handler.</param>
        /// <returns>transaction result.</returns>
        internal async Task<TransactionResponse> VoidAsync(
            VoidRequest voidRequest,
            IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            try
            {
                _communicationService = new CommunicationService(_pluginLogger, _settingsService, _dal, HandlePedMessages);
                _communicationService.ConnectToServer();
                var serverRequest = requestHandler.CreateVoidRequest(voidRequest);
                // The reply is cast before the flag is set, because the flag lives on
                // CardServiceResponse.
                var response = (CardServiceResponse)await _dal.SendAndReceiveAsync<CardServiceRequest>(serverRequest);

                // Makes GetTransactionType report Void whatever service type the terminal
                // returned.
                response.IsVoidRequest = true;
                
                return responseHandler.ProcessVoidResponse(response, voidRequest);
            }
            finally
            {
                if (EventArgs == null || !EventArgs.NeedCashierInput)
                {
                    _communicationService.DisconnectFromServer();
                }
            }
        }

        /// <summary>
        /// Queries the PED for the last transaction.
        /// </summary>
        /// <param name="requestHandler">The request handler.</param>
        /// <param name="responseHandler">The response handler.</param>
        /// <returns></returns>
        internal async Task<TransactionResponse> GetLastTransactionAsync(
            IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            try
            {
                _communicationService = new CommunicationService(_pluginLogger, _settingsService, _dal, HandlePedMessages);
                _communicationService.ConnectToServer();
                var serverRequest = requestHandler.CreateGetLastTransactionRequest();
                var response = await _dal.SendAndReceiveAsync<CardServiceRequest>(serverRequest);
                return responseHandler.ProcessGetLastTransactionResponse((CardServiceResponse)response);
            }
            finally
            {
                if (EventArgs == null || !EventArgs.NeedCashierInput)
                {
                    _communicationService.DisconnectFromServer();
                }
            }
        }

        /// <summary>
        /// Processes a user's verification response from the PED
        /// </summary>
        /// <returns>A TransactionResponse containing the result</returns>
        internal async Task<TransactionResponse> VerifyAsync(IResponseHandler responseHandler, System.Collections.Generic.List<Verification> verifications)
        {
            try
            {
                // Uses the reply that HandlePedMessages stored on EventArgs. If no verification of
                // the matching type is supplied, this throws before anything is sent.
                var verificationResponse = responseHandler.CreateVerificationResponse(EventArgs.MessageResponse,verifications);
                // The connection must still be the one left open after the input request; if it
                // has dropped, a communication failure is raised instead of sending.
                if (!_communicationService.IsConnected)
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                _communicationService.SendToServer(verificationResponse);
                var reply =
                    await _dal.ReceiveAsync<CardServiceRequest>(); // awaits only one message - the response from the PED

                return responseHandler.ProcessVerificationRequiredResponse((CardServiceResponse)reply);
            }
            finally
            {
                // Unlike the other operations, this always disconnects, ending the open
                // cashier-input session.
                _communicationService.DisconnectFromServer();
            }
        }

        internal async Task<ReportResponse> ZReport(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            try
            {
                _communicationService = new CommunicationService(_pluginLogger, _settingsService, _dal, HandlePedMessages);
                _communicationService.ConnectToServer();
                var serverRequest = requestHandler.CreateZReportRequest();
                // Sent as a ServiceRequest rather than a card service request, and the reply is
                // cast to ServiceResponse for the report mapping.
                var response = await _dal.SendAndReceiveAsync<ServiceRequest>(serverRequest);
                return responseHandler.ProcessZReportResponse((ServiceResponse)response);
            }
            finally
            {
                if (EventArgs == null || !EventArgs.NeedCashierInput)
                {
                    _communicationService.DisconnectFromServer();
                }
            }
        }

        /// <summary>
        /// Handles the ped messages.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The args.</param>
        private void HandlePedMessages(object sender, TcpMessageHandlerEventArgs e)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"Received Request: {e.MessageReceived.ToXml()} from PED.");
            // Each terminal message replaces EventArgs, so the flags that decide whether to
            // disconnect come from the most recent message only.
            EventArgs = e;
            var responseHandler = new ResponseHandler.ResponseHandler(_settingsService, _pluginLogger);
            // Passing the field by ref means that every write the handler makes through e lands on
            // the instance stored in EventArgs.
            var (sendCashierMessageToUI, cashierMessage) = responseHandler.CreateDeviceMessageResponse(ref EventArgs, _dal);
            // Only output for targets other than receipt printer and barcode scanner produces a
            // progress update; input requests and receipts return here.
            if (!sendCashierMessageToUI)
            {
                return;
            }
            ProgressUpdate?.Invoke(this, cashierMessage);
        }
    }
}
