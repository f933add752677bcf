using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using RestSharp;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.SytaRen.GALVIVO.Requests;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    /// <summary>
    /// Implementation of EFT service
    /// </summary>
    internal class EFTService
    {
        #region Fields

        /// <summary>
        /// Data handler and api
        /// </summary>
        private readonly IDal _dal;
        /// <summary>
        /// Passed on to the response and receipt handlers so they can read settings such as receipt
        /// width and printing.
        /// </summary>
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Api urls
        /// </summary>
        private readonly string _paymentUrl = @"/api/switchio/pay/v2/payment";
        /// <summary>
        /// Every operation shares the status, result and confirm endpoints below; only the starting
        /// URL differs.
        /// </summary>
        private readonly string _statusUrl = @"/api/switchio/pay/v2/status";
        private readonly string _resultUrl = @"/api/switchio/pay/v2/result";
        private readonly string _confirmUrl = @"/api/switchio/pay/v2/confirm";
        private readonly string _refundUrl = @"/api/switchio/pay/v2/refund";
        private readonly string _reverseUrl = @"/api/switchio/pay/v2/reverse";
        private readonly string _preAuthUrl = @"/api/switchio/pay/v2/preauth";
        private readonly string _preAuthCompleteUrl = @"/api/switchio/pay/v2/preauth/complete";
        private readonly string _preAuthIncrementUrl = @"/api/switchio/pay/v2/preauth/increment";
        private readonly string _preAuthCancelUrl = @"/api/switchio/pay/v2/preauth/cancel";
        /// <summary>
        /// The closing (Z report) uses the same start, poll and result sequence as a payment.
        /// </summary>
        private readonly string _zReportUrl = @"/api/switchio/pay/v2/closing";
        #endregion

        #region Ctor

        /// <summary>
        /// EFT service ctr
        /// </summary>
        /// <param name="dal"></param>
        /// <param name="settingsService"></param>
        internal EFTService(IDal dal, ISettingsService settingsService)
        {
            // Both dependencies are stored as given, with no null check.
            _dal = dal;
            _settingsService = settingsService;
        }

        #endregion

        #region Eft Service Methods

        /// <summary>
        /// Create and process a purchase request
        /// </summary>
        /// <param name="purchaseRequest"></param>
        /// <param name="requestHandler"></param>
        /// <param name="responseHandler"></param>
        /// <returns></returns>

        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create a purchase request and send it to the Terminal using service api
            TransactionRequest requestObject = requestHandler.CreatePurchaseRequest(purchaseRequest);
            // One client serves the whole exchange, so the start, poll, result and confirm calls
            // all go to the same terminal address.
            var restClient = requestHandler.CreateRestClient();
            var restRequest = requestHandler.CreateRestRequest<TransactionRequest>(requestObject, _paymentUrl, Method.POST);
            // receive the response
            var responseObject = await _dal.SendAndReceiveAsync(restClient, restRequest);

            // The status request reuses the TransactionId from the start reply and the
            // SecureString from the original request; both must match for the API to find the
            // transaction.
            ResultOrStatusRequest statusRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var statusRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(statusRequestObject, _statusUrl, Method.POST);
            // Wait for completed status
            await _dal.Poll(statusRequest, restClient);

            // Get result
            ResultOrStatusRequest resultRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            // Fetched only after Poll returns, because the result is not final until the status
            // shows completion.
            var resultRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(resultRequestObject, _resultUrl, Method.POST);
            var altaResponse = await _dal.GetResponseAsync(restClient, resultRequest);

            // Confirm result to continue
            ConfirmRequest confirmRequestObject = requestHandler.CreateConfirmRequest(resultRequestObject.SecureString, resultRequestObject.TransactionId, true);
            var confirmRequest = requestHandler.CreateRestRequest<ConfirmRequest>(confirmRequestObject, _confirmUrl, Method.POST);
            // The confirm reply is not inspected here. Any failure has to come out of the data
            // layer as an exception.
            await _dal.GetConfirmAsync(restClient, confirmRequest);

            // The result is mapped only after the confirm call has completed.
            return responseHandler.ProcessTransactionResponse(altaResponse, purchaseRequest, _settingsService);
        }

        /// <summary>
        /// Create and process a refund request
        /// </summary>
        /// <param name="refundRequest"></param>
        /// <param name="requestHandler"></param>
        /// <param name="responseHandler"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create a refund request and send it to the Terminal using service api
            TransactionRequest requestObject = requestHandler.CreateRefundRequest(refundRequest);
            // Same sequence as purchase (start, poll, result, confirm), but started at the refund
            // URL.
            var restClient = requestHandler.CreateRestClient();
            var restRequest = requestHandler.CreateRestRequest<TransactionRequest>(requestObject, _refundUrl, Method.POST);
            // receive the response
            var responseObject = await _dal.SendAndReceiveAsync(restClient, restRequest);

            ResultOrStatusRequest statusRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var statusRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(statusRequestObject, _statusUrl, Method.POST);
            // Wait for completed status
            await _dal.Poll(statusRequest, restClient);

            // Get result
            ResultOrStatusRequest resultRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var resultRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(resultRequestObject, _resultUrl, Method.POST);
            var altaResponse = await _dal.GetResponseAsync(restClient, resultRequest);

            // Confirm result to continue
            ConfirmRequest confirmRequestObject = requestHandler.CreateConfirmRequest(resultRequestObject.SecureString, resultRequestObject.TransactionId, true);
            var confirmRequest = requestHandler.CreateRestRequest<ConfirmRequest>(confirmRequestObject, _confirmUrl, Method.POST);
            await _dal.GetConfirmAsync(restClient, confirmRequest);

            return responseHandler.ProcessTransactionResponse(altaResponse, refundRequest, _settingsService);
        }

        /// <summary>
        /// Create and process a reverse request
        /// </summary>
        /// <param name="voidRequest"></param>
        /// <param name="requestHandler"></param>
        /// <param name="responseHandler"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create a reverse request and send it to the Terminal using service api
            ReverseRequest requestObject = requestHandler.CreateVoidRequest(voidRequest);
            // Reversal uses ReverseRequest but still carries the SecureString needed for the
            // follow-up calls.
            var restClient = requestHandler.CreateRestClient();
            var restRequest = requestHandler.CreateRestRequest<ReverseRequest>(requestObject, _reverseUrl, Method.POST);
            // receive the response
            var responseObject = await _dal.SendAndReceiveAsync(restClient, restRequest);

            ResultOrStatusRequest statusRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var statusRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(statusRequestObject, _statusUrl, Method.POST);
            // Wait for completed status
            await _dal.Poll(statusRequest, restClient);

            // Get result
            ResultOrStatusRequest resultRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var resultRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(resultRequestObject, _resultUrl, Method.POST);
            // This path sends no confirm call: it returns straight after reading the result.
            var altaResponse = await _dal.GetResponseAsync(restClient, resultRequest);

            return responseHandler.ProcessTransactionResponse(altaResponse, voidRequest, _settingsService);
        }

        /// <summary>
        /// Create and process last transaction request
        /// </summary>
        /// <param name="requestHandler"></param>
        /// <param name="responseHandler"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // The request object built here is not sent; before any transaction the handler receives null.
            requestHandler.CreateGetLastTransactionRequest();
            // The result of the last transaction started is fetched again from the terminal.
            if (string.IsNullOrEmpty(_dal.LastTransactionId))
                return responseHandler.ProcessGetLastTransactionResponse(null);
            var restClient = requestHandler.CreateRestClient();
            var resultRequestObject = requestHandler.CreateResultOrStatusRequest(_dal.LastTransactionId, _settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.Password));
            var resultRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(resultRequestObject, _resultUrl, Method.POST);
            return responseHandler.ProcessTransactionResponse(await _dal.GetResponseAsync(restClient, resultRequest), new BaseRequest(), _settingsService);
        }

        /// <summary>
        /// Create and process pre auth request
        /// </summary>
        /// <param name="purchaseRequest"></param>
        /// <param name="requestHandler"></param>
        /// <param name="responseHandler"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create a pre auth request and send it to the Terminal using service api
            TransactionRequest requestObject = requestHandler.CreatePurchaseRequest(purchaseRequest);
            // Pre-authorisation reuses the purchase request builder; only the endpoint differs.
            var restClient = requestHandler.CreateRestClient();
            var restRequest = requestHandler.CreateRestRequest<TransactionRequest>(requestObject, _preAuthUrl, Method.POST);
            // receive the response
            var responseObject = await _dal.SendAndReceiveAsync(restClient, restRequest);

            ResultOrStatusRequest statusRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var statusRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(statusRequestObject, _statusUrl, Method.POST);
            // Wait for completed status
            await _dal.Poll(statusRequest, restClient);

            // Get result
            ResultOrStatusRequest resultRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var resultRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(resultRequestObject, _resultUrl, Method.POST);
            var altaResponse = await _dal.GetResponseAsync(restClient, resultRequest);

            // Confirm result to continue
            ConfirmRequest confirmRequestObject = requestHandler.CreateConfirmRequest(resultRequestObject.SecureString, resultRequestObject.TransactionId, true);
            var confirmRequest = requestHandler.CreateRestRequest<ConfirmRequest>(confirmRequestObject, _confirmUrl, Method.POST);
            await _dal.GetConfirmAsync(restClient, confirmRequest);

            return responseHandler.ProcessTransactionResponse(altaResponse, purchaseRequest, _settingsService);
        }

        /// <summary>
        /// Create and process pre auth complete request
        /// </summary>
        /// <param name="finalizePreAuthRequest"></param>
        /// <param name="requestHandler"></param>
        /// <param name="responseHandler"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> PreAuthCompleteAsync(FinalizePreAuthRequest finalizePreAuthRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create a pre auth complete request and send it to the Terminal using service api
            PreAuthCompleteRequest requestObject = requestHandler.CreateFinalizePreAuthRequest(finalizePreAuthRequest);
            // Completion is started from FinalizePreAuthRequest, and that same object is handed to
            // the response mapper.
            var restClient = requestHandler.CreateRestClient();
            var restRequest = requestHandler.CreateRestRequest<PreAuthCompleteRequest>(requestObject, _preAuthCompleteUrl, Method.POST);
            // receive the response
            var responseObject = await _dal.SendAndReceiveAsync(restClient, restRequest);

            ResultOrStatusRequest statusRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var statusRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(statusRequestObject, _statusUrl, Method.POST);
            // Wait for completed status
            await _dal.Poll(statusRequest, restClient);

            // Get result
            ResultOrStatusRequest resultRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var resultRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(resultRequestObject, _resultUrl, Method.POST);
            var altaResponse = await _dal.GetResponseAsync(restClient, resultRequest);

            // Confirm result to continue
            ConfirmRequest confirmRequestObject = requestHandler.CreateConfirmRequest(resultRequestObject.SecureString, resultRequestObject.TransactionId, true);
            var confirmRequest = requestHandler.CreateRestRequest<ConfirmRequest>(confirmRequestObject, _confirmUrl, Method.POST);
            await _dal.GetConfirmAsync(restClient, confirmRequest);

            return responseHandler.ProcessTransactionResponse(altaResponse, finalizePreAuthRequest, _settingsService);
        }

        /// <summary>
        /// Create and process pre auth increment request
        /// </summary>
        /// <param name="purchaseRequest"></param>
        /// <param name="requestHandler"></param>
        /// <param name="responseHandler"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> PreAuthIncrementAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create a pre auth increment request and send it to the Terminal using service api
            PreAuthIncrementRequest requestObject = requestHandler.CreateIncrementPreAuthRequest(purchaseRequest);
            // The increment is built from a PurchaseRequest through its own builder and posted to
            // the increment URL.
            var restClient = requestHandler.CreateRestClient();
            var restRequest = requestHandler.CreateRestRequest<PreAuthIncrementRequest>(requestObject, _preAuthIncrementUrl, Method.POST);
            // receive the response
            var responseObject = await _dal.SendAndReceiveAsync(restClient, restRequest);

            ResultOrStatusRequest statusRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var statusRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(statusRequestObject, _statusUrl, Method.POST);
            // Wait for completed status
            await _dal.Poll(statusRequest, restClient);

            // Get result
            ResultOrStatusRequest resultRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var resultRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(resultRequestObject, _resultUrl, Method.POST);
            var altaResponse = await _dal.GetResponseAsync(restClient, resultRequest);

            // Confirm result to continue
            ConfirmRequest confirmRequestObject = requestHandler.CreateConfirmRequest(resultRequestObject.SecureString, resultRequestObject.TransactionId, true);
            var confirmRequest = requestHandler.CreateRestRequest<ConfirmRequest>(confirmRequestObject, _confirmUrl, Method.POST);
            await _dal.GetConfirmAsync(restClient, confirmRequest);

            return responseHandler.ProcessTransactionResponse(altaResponse, purchaseRequest, _settingsService);
        }

        /// <summary>
        /// Create and process pre auth cancel request
        /// </summary>
        /// <param name="voidRequest"></param>
        /// <param name="requestHandler"></param>
        /// <param name="responseHandler"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> PreAuthCancelAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create a pre auth cancel request and send it to the Terminal using service api
            ReverseRequest requestObject = requestHandler.CreateVoidRequest(voidRequest);
            // Cancel reuses the void request builder with the cancel URL, and, like the void path,
            // skips the confirm call.
            var restClient = requestHandler.CreateRestClient();
            var restRequest = requestHandler.CreateRestRequest<ReverseRequest>(requestObject, _preAuthCancelUrl, Method.POST);
            // receive the response
            var responseObject = await _dal.SendAndReceiveAsync(restClient, restRequest);

            ResultOrStatusRequest statusRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var statusRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(statusRequestObject, _statusUrl, Method.POST);
            // Wait for completed status
            await _dal.Poll(statusRequest, restClient);

            // Get result
            ResultOrStatusRequest resultRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var resultRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(resultRequestObject, _resultUrl, Method.POST);
            var altaResponse = await _dal.GetResponseAsync(restClient, resultRequest);

            return responseHandler.ProcessTransactionResponse(altaResponse, voidRequest, _settingsService);
        }

        /// <summary>
        /// Create and process Zreport request
        /// </summary>
        /// <param name="requestHandler"></param>
        /// <param name="receiptHandler"></param>
        /// <returns></returns>
        internal async Task<ReportResponse> ZReportAsync(IRequestHandler requestHandler, IReceiptHandler receiptHandler)
        {
            // create a zreport request and send it to the Terminal using service api
            ClosingRequest requestObject = requestHandler.CreateZreport();
            // The closing carries a SecureString like the transaction requests, and the follow-up
            // calls need it.
            var restClient = requestHandler.CreateRestClient();
            var restRequest = requestHandler.CreateRestRequest< ClosingRequest>(requestObject, _zReportUrl, Method.POST);
            // receive the response
            var responseObject = await _dal.SendAndReceiveAsync(restClient, restRequest);

            ResultOrStatusRequest statusRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var statusRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(statusRequestObject, _statusUrl, Method.POST);
            // Wait for completed status
            await _dal.Poll(statusRequest, restClient);

            // Get result
            ResultOrStatusRequest resultRequestObject = requestHandler.CreateResultOrStatusRequest(responseObject.TransactionId, requestObject.SecureString);
            var resultRequest = requestHandler.CreateRestRequest<ResultOrStatusRequest>(resultRequestObject, _resultUrl, Method.POST);
            // Uses the report-specific reader instead of GetResponseAsync, because the closing
            // result has a different shape.
            var altaResponse = await _dal.GetReportResponseAsync(restClient, resultRequest);

            // No confirm is sent for the closing; the report goes straight to the receipt handler.
            return receiptHandler.ProcessZreport(altaResponse, _settingsService);
        }
        #endregion
    }
}
