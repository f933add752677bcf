/*
 * Provides a CurrencyCodeMismatch builder that ignores the payment event it receives and returns a
 * new default TransactionResponse.
 */
namespace MelveDex.Plugin.Ixdara.Global.Standard.COM
{
    using MelveDex.Domain.EFT;
    using FenleZo;

    internal class ListenerResponseHandler
    {
        public ListenerResponseHandler()
        {
        }

        /// <summary>
        /// The response from sdk.
        /// </summary>
        public TransactionResponse CurrencyCodeMismatch(PaymentCompletedEvent sdkEvent)
        {
            return new TransactionResponse();
        }
    }
}
