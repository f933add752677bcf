/*
 * Declares asynchronous terminal operations: connect, check or drop the connection, and start
 * payment, refund, void or inquiry calls.
 */
namespace MelveDex.Plugin.Tellador
{
    using GarvoTo;
    using TelreVia.Models;
    using System.Threading.Tasks;

    internal interface IDal
    {
        Task<RefundResponseVm> StartRefundAsync(TelladorRequest request);

        Task<CashierHandler> ConnectAsync();

        Task DisconnectAsync();

        /// <summary>
        /// Returns a CashierHandler, like ConnectAsync, rather than a plain status flag.
        /// </summary>
        Task<CashierHandler> CheckConnection();

        Task<PaymentResponseVm> StartPaymentAsync(TelladorRequest request);

        Task<VoidResponseVm> StartVoidAsync(TelladorRequest request);

        Task<PaymentInquiryResponseVm> PaymentInquiryAsync(TelladorRequest request);
    }

}
