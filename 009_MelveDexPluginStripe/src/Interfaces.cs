using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Core;

namespace MelveDex.Plugin.Stripe
{
    /// <summary>
    /// Interface for Data Access Layer - handles communication with the payment terminal
    /// </summary>
    internal interface IDal
    {
        /// <summary>
        /// Requests and responses are typed as object, so each implementation must agree with the
        /// handlers on the concrete message types passed through.
        /// </summary>
        Task SendAsync(object requestObject);
        Task<object> ReceiveAsync();
        /// <summary>
        /// Pairs one send with its reply in a single call, unlike calling SendAsync and
        /// ReceiveAsync separately.
        /// </summary>
        Task<object> SendAndReceiveAsync(object requestObject);
    }

    /// <summary>
    /// Interface for Plugin Logger
    /// </summary>
    internal interface IPluginLogger
    {
        void SetLogService(ILogService logService);
        void Log(LoggingLevel loggingLevel, string message);
        /// <summary>
        /// Fully qualified with global:: so the name resolves to MelveDex.Core.Logger from inside
        /// this plugin's namespace.
        /// </summary>
        global::MelveDex.Core.Logger GetLogHandle();
    }

    /// <summary>
    /// Interface for Request Handler - creates Stripe request objects
    /// </summary>
    internal interface IRequestHandler
    {
        object CreatePurchaseRequest(PurchaseRequest purchaseRequest);
        object CreateRefundRequest(RefundRequest refundRequest);
        object CreateVoidRequest(VoidRequest voidRequest);
        object CreateGetLastTransactionRequest();
    }

    /// <summary>
    /// Interface for Response Handler - process Stripe response objects
    /// </summary>
    internal interface IResponseHandler
    {
        /// <summary>
        /// Takes the original request alongside the reply so the result can be built from both.
        /// </summary>
        TransactionResponse ProcessPurchaseResponse(object responseObject, PurchaseRequest purchaseRequest);
        TransactionResponse ProcessRefundResponse(object responseObject, RefundRequest refundRequest);
        TransactionResponse ProcessVoidResponse(object responseObject, VoidRequest voidRequest);
        /// <summary>
        /// Has no request parameter, so the result is built from the reply alone.
        /// </summary>
        TransactionResponse ProcessGetLastTransactionResponse(object responseObject);
    }
}
