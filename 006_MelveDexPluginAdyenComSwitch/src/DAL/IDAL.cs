/*
 * Declares the data-access contract for the payment service: opening and closing a connection,
 * sending terminal requests and checkout payment requests asynchronously, running a diagnostics
 * check on a terminal, and capturing, updating or cancelling a pre-authorisation.
 */
using Adyen.Model.Checkout;
using Adyen.Model.Payment;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using System.Threading.Tasks;

namespace MelveDex.Plugin.AdyenCom.Switch.DAL
{
    public interface IDAL
    {
        void InitializeConnection();
        Task<SaleToPOIResponse> ProcessTransactionAsync(SaleToPOIRequest requestData);
        Task<Adyen.Model.Checkout.PaymentResponse> ProcessTransactionAsync(Adyen.Model.Checkout.PaymentRequest requestData);
        Task<bool> DiagnosticsAsync(string terminalId);
        void CloseConnection();

        //Pre-auth methods
        Task<PaymentCaptureResponse> ProcessFinalizePreAuthAsync(PaymentCaptureRequest paymentCaptureRequest, string originalId);
        /// <summary>
        /// Like capture, the amount update takes the original identifier as a separate argument.
        /// Cancel takes only its request object.
        /// </summary>
        Task<PaymentAmountUpdateResponse> ProcessUpdatePreAuthAsync(PaymentAmountUpdateRequest paymentAmountUpdateRequest, string originalId);
        Task<Adyen.Model.Payment.ModificationResult> ProcessCancelPreAuthAsync(Adyen.Model.Payment.CancelOrRefundRequest cancelPreAuthRequest);
    }
}
