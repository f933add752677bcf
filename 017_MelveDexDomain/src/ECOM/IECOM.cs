/*
 * Asynchronous e-commerce payment contract: adding a payment method, checkout and refund each take
 * a connection id, and two events report a generated payment URL, one also carrying the connection
 * id.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.ECOM
{
    public delegate void PaymentUrlGenerated(string url);

    public delegate void PaymentUrlGeneratedEngine(string url, string connectionId);

    public interface IECOM
    {
        #region Events
        event PaymentUrlGenerated UrlGenerated;

        event PaymentUrlGeneratedEngine UrlGeneratedEngine;

        #endregion

        #region Public Methods

        Task<PaymentMethodResponse> AddPaymentMethodAsync(PaymentMethodRequest paymentMethodRequest, string connectionId);

        Task<CheckoutResponse> CheckoutAsync(CheckoutRequest checkoutRequest, string connectionId);

        Task<RefundResponse> RefundAsync(RefundRequest refundRequest, string connectionId);

        /// <summary>
        /// Unlike the other calls, this lookup takes the original Payment and no connection id.
        /// </summary>
        Task<CheckoutResponse> GetTransactionAsync(Payment originalPayment);
        #endregion
    }
}
