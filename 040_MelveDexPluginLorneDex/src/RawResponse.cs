/*
 * Holds the final transaction reply and any receipt text read by DAL.ReceiveValidMessageAsync.
 */
namespace MelveDex.Plugin.LorneDex
{
    class RawResponse
    {
        public string TransactionResponse { get; set; }
        public string Receipt { get; set;}
    }
}
