/*
 * Runs payment transactions against a remote service through the injected data access layer. A
 * request handler builds each request, a JSON deserializer parses each reply, and a response
 * handler maps the result back. Purchase, refund and void first record the transaction id and type
 * in the recovery vault, and GetLastTransactionAsync later reads that record to query the service.
 * A purchase starts a payment and then polls its status, sending cancel calls on timeout, after
 * CancelAsync, or when the device stays at one status too long. Each transaction fetches customer
 * and merchant receipts before mapping.
 */
namespace MelveDex.Plugin.RazorPay;

using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RazorPay.Models;
using MelveDex.Plugin.RazorPay.Models.Responses;
using MelveDex.Plugin.RazorPay.Services.JsonDeserializeService;
using MelveDex.Plugin.RazorPay.Services.RecoveryVaultService;
using System;
using System.Threading;
using System.Threading.Tasks;

internal class EFTService
{
    /// <summary>
    /// Created anew by each PurchaseAsync and cancelled by CancelAsync. It stays null until the
    /// first purchase, so cancelling before then does nothing.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private readonly IDal _dal;
    private readonly ISettingsService _settingsService;
    private readonly IRecoveryVaultService _recoveryVaultService;

    public event EFTProgressUpdate ProgressUpdateEvent;

    internal EFTService(IDal dal, IRecoveryVaultService recoveryVaultService, ISettingsService settingsService)
    {
        _dal = dal;
        _settingsService = settingsService;
        _recoveryVaultService = recoveryVaultService;
    }

    /// <summary>
    /// Stores the transaction in the vault before any network call, so the record exists even if
    /// sending fails. It then starts the payment, polls its status and builds the result with both
    /// receipts.
    /// </summary>
    internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IJsonDeserializerService jsonDeserializerService, IRequestHandler requestHandler, IResponseHandler responseHandler)
    {
        // Save to recovery vault
        var recoveryTransactionData = new RecoveryTransactionData
        {
            TransactionType = TransactionType.Purchase.ToString(),
            TransactionId = purchaseRequest.TransactionId
        };
        _recoveryVaultService.SaveTransaction(recoveryTransactionData);

        // Create and await request for payment
        var paymentRequest = requestHandler.CreatePurchaseRequest(purchaseRequest);
        var paymentResponse = await _dal.SendAsync(paymentRequest, "pay");
        RazorStartPayResponse razorResponse = jsonDeserializerService.DeserializeRazorStartPayResponse(paymentResponse);

        // Status and cancel request
        string razorStatusRequest = requestHandler.CreateStatusRequest(razorResponse.P2pRequestId);
        string razorCancelRequest = requestHandler.CreateCancelRequest(razorResponse.P2pRequestId);
        // The setting is in seconds and the source takes milliseconds. With the default of 180
        // from Settings, the token fires 180000 ms after this line, counted from the start reply
        // and not from method entry.
        _cancellationTokenSource = new CancellationTokenSource(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000);
        CancellationToken cancellationToken = _cancellationTokenSource.Token;

        // Poll status until timeout is reached or cancel command is received
        RazorStatusResponse razorStatusResponse = null;
        // Updated by every cancel reply. Once a reply clears it, later passes send no more cancel
        // requests.
        bool transactionCanBeCanceled = true;
        // Set only from each status reply, so the loop runs at least once. It ends when the
        // service reports a final state, unless a stuck device status breaks out first.
        bool transactionIsEnded = false;
        DateTime? p2pDeviceSentStartTime = null;

        while (!transactionIsEnded)
        {
            // After the token fires, a cancel is sent on every pass until a reply clears the flag.
            // Status is still polled afterwards, so the final state is read from the service.
            if (cancellationToken.IsCancellationRequested && transactionCanBeCanceled)
            {
                var cancelResponse = await _dal.SendAsync(razorCancelRequest, "cancel");
                jsonDeserializerService.DeserializeRazorCancelResponse(cancelResponse, out transactionCanBeCanceled);
            }

            var statusResponse = await _dal.SendAsync(razorStatusRequest, "status");
            // Keeps the latest reply after the loop, and that reply decides the outcome handed to
            // the response handler.
            razorStatusResponse = jsonDeserializerService.DeserializeRazorStatusResponse(statusResponse, out transactionIsEnded);

            // If transaction is stuck at "P2P_DEVICE_SENT" for 60 seconds we cancel it.
            if (razorStatusResponse?.MessageCode == "P2P_DEVICE_SENT")
            {
                // For example, first seen at t=0 records the time, and seen again at t=30 does
                // nothing. Seen at t=61, the gap exceeds 60 s, so a cancel is sent and the loop
                // ends. Any other code in between resets the clock to null.
                if (p2pDeviceSentStartTime == null)
                {
                    // Start tracking the time when 'P2P_DEVICE_SENT' is first seen
                    p2pDeviceSentStartTime = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - p2pDeviceSentStartTime.Value > TimeSpan.FromSeconds(60))
                {
                    // If an earlier cancel reply already cleared the flag, the loop ends without
                    // another cancel or progress event.
                    if (!transactionCanBeCanceled)
                        break;

                    var cancelResponse = await _dal.SendAsync(razorCancelRequest, "cancel");
                    jsonDeserializerService.DeserializeRazorCancelResponse(cancelResponse, out transactionCanBeCanceled);

                    // Raise a progress update event indicating the transaction has been canceled due to the 'P2P_DEVICE_SENT' issue
                    RaiseProgressUpdateEvent("Transaction canceled due to 'P2P_DEVICE_SENT' status persisting for 60 seconds.");
                    // Leaving here skips the progress update at the bottom of the loop. The last
                    // reply still reads P2P_DEVICE_SENT, which the response handler maps to a
                    // cancelled result.
                    break;
                }
            }
            else
            {
                // Reset the timer if the status is not 'P2P_DEVICE_SENT'
                p2pDeviceSentStartTime = null;
            }

            // This exact message text is replaced by a terminal-offline notice. Any other message,
            // or null when the reply was null, is passed through as is.
            if (razorStatusResponse?.Message == "PushToPay Notification has been Sent to device.")
                RaiseProgressUpdateEvent("Payment terminal is offline");
            else
                RaiseProgressUpdateEvent(razorStatusResponse?.Message);
        }

        // Get receipts
        var razorCustomerReceiptResponse = await GetReceipts(requestHandler, jsonDeserializerService, razorStatusResponse?.ReceiptUrl, isMerchantCopy: false);
        var razorMerchantReceiptResponse = await GetReceipts(requestHandler, jsonDeserializerService, razorStatusResponse?.ReceiptUrl, isMerchantCopy: true);
        var purchaseResponse = responseHandler.ProcessPurchaseResponse(razorStatusResponse, razorCustomerReceiptResponse, razorMerchantReceiptResponse, purchaseRequest);

        return purchaseResponse;
    }

    /// <summary>
    /// Returns an empty response object instead of null when the URL is null or empty, so the
    /// parser always receives an instance. Only a non-empty URL causes a request, sent to the same
    /// path as the report.
    /// </summary>
    private async Task<RazorReceiptResponse> GetReceipts(IRequestHandler requestHandler, IJsonDeserializerService jsonDeserializerService, string receiptUrl, bool isMerchantCopy)
    {
        var razorReceiptResponse = new RazorReceiptResponse();

        if (!string.IsNullOrEmpty(receiptUrl))
        {
            var getReceiptRequest = requestHandler.CreateGetReceiptRequest(receiptUrl, isMerchantCopy);
            var getReceiptResponse = await _dal.SendAsync(getReceiptRequest, "ca/portal/fetch/data");
            razorReceiptResponse = jsonDeserializerService.DeserializeRazorReceiptResponse(getReceiptResponse);
        }

        return razorReceiptResponse;
    }

    /// <summary>
    /// Same vault-first order as a purchase, but a single call with no polling or cancel. The
    /// receipt URL comes from the refund reply.
    /// </summary>
    internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IJsonDeserializerService jsonDeserializerService, IRequestHandler requestHandler, IResponseHandler responseHandler)
    {
        // Save to recovery vault
        var recoveryTransactionData = new RecoveryTransactionData
        {
            TransactionType = TransactionType.Refund.ToString(),
            TransactionId = refundRequest.TransactionId
        };
        _recoveryVaultService.SaveTransaction(recoveryTransactionData);

        var razorRefundRequest = requestHandler.CreateRefundRequest(refundRequest);
        var refundResponse = await _dal.SendAsync(razorRefundRequest, "payment/unified/refund");
        RazorRefundResponse razorRefundResponse = jsonDeserializerService.DeserializeRazorRefundResponse(refundResponse);

        var razorCustomerReceiptResponse = await GetReceipts(requestHandler, jsonDeserializerService, razorRefundResponse?.ReceiptUrl, isMerchantCopy: false);
        var razorMerchantReceiptResponse = await GetReceipts(requestHandler, jsonDeserializerService, razorRefundResponse?.ReceiptUrl, isMerchantCopy: true);
        var refundResult = responseHandler.ProcessRefundResponse(razorRefundResponse, razorCustomerReceiptResponse, razorMerchantReceiptResponse, refundRequest);
        return refundResult;
    }

    /// <summary>
    /// Follows RefundAsync step for step with the void request and path.
    /// </summary>
    internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IJsonDeserializerService jsonDeserializerService, IRequestHandler requestHandler, IResponseHandler responseHandler)
    {
        // Save to recovery vault
        var recoveryTransactionData = new RecoveryTransactionData
        {
            TransactionType = TransactionType.Void.ToString(),
            TransactionId = voidRequest.TransactionId
        };
        _recoveryVaultService.SaveTransaction(recoveryTransactionData);

        var razorRefundRequest = requestHandler.CreateVoidRequest(voidRequest);
        var voidResponse = await _dal.SendAsync(razorRefundRequest, "payment/void");
        RazorVoidResponse razorVoidResponse = jsonDeserializerService.DeserializeRazorVoidResponse(voidResponse);

        var razorCustomerReceiptResponse = await GetReceipts(requestHandler, jsonDeserializerService, razorVoidResponse?.ReceiptUrl, isMerchantCopy: false);
        var razorMerchantReceiptResponse = await GetReceipts(requestHandler, jsonDeserializerService, razorVoidResponse?.ReceiptUrl, isMerchantCopy: true);
        var voidResult = responseHandler.ProcessVoidResponse(razorVoidResponse, razorCustomerReceiptResponse, razorMerchantReceiptResponse, voidRequest);
        return voidResult;
    }

    /// <summary>
    /// Reads whatever the last purchase, refund or void stored; if none was stored, the vault
    /// returns empty strings. The stored type is passed on so the response handler can set the
    /// transaction type.
    /// </summary>
    internal async Task<TransactionResponse> GetLastTransactionAsync(IJsonDeserializerService jsonDeserializerService, IRequestHandler requestHandler, IResponseHandler responseHandler)
    {
        // Retrieve from recovery vault
        var recoveryData = _recoveryVaultService.GetLastTransaction();

        var razorGetLastTransactionRequest = requestHandler.CreateGetLastTransactionRequest(recoveryData.TransactionId);
        var getLastTransactionResult = await _dal.SendAsync(razorGetLastTransactionRequest, "txn/details");
        RazorGetLastTransResponse razorGetLastTransResponse = jsonDeserializerService.DeserializeRazorGetLastTransResponse(getLastTransactionResult);

        var razorCustomerReceiptResponse = await GetReceipts(requestHandler, jsonDeserializerService, razorGetLastTransResponse?.ReceiptUrl, isMerchantCopy: false);
        var razorMerchantReceiptResponse = await GetReceipts(requestHandler, jsonDeserializerService, razorGetLastTransResponse?.ReceiptUrl, isMerchantCopy: true);
        var getLastTransactionResponse = responseHandler.ProcessGetLastTransactionResponse(razorGetLastTransResponse, razorCustomerReceiptResponse, razorMerchantReceiptResponse, recoveryData);
        return getLastTransactionResponse;
    }

    /// <summary>
    /// Sends the report request to the same path used for receipts and writes no vault record.
    /// </summary>
    internal async Task<ReportResponse> GetReportAsync(IJsonDeserializerService jsonDeserializerService, IRequestHandler requestHandler, IResponseHandler responseHandler)
    {
        var razorReportRequest = requestHandler.CreateGetReportRequest();
        var getReportResult = await _dal.SendAsync(razorReportRequest, "ca/portal/fetch/data");
        RazorReportResponse razorReportResponse = jsonDeserializerService.DeserializeRazorReportResponse(getReportResult);

        return responseHandler.ProcessReportResponse(razorReportResponse);
    }

    /// <summary>
    /// Only cancels the token. The cancel request itself is sent by a running purchase's polling
    /// loop on its next pass. Returns an already completed task.
    /// </summary>
    public async Task CancelAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
    {
        _cancellationTokenSource?.Cancel();

        await Task.CompletedTask;
    }

    public void RaiseProgressUpdateEvent(string message)
    {
        ProgressUpdateEvent?.Invoke(message);
    }
}
