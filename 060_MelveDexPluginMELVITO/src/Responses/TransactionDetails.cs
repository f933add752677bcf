/*
 * Pairs the service's Response with its SignatureRequired part for ResponseHandler to consume.
 */
namespace MelveDex.Plugin.MELVITO.Responses
{
    internal class TransactionDetails
    {
        public Response Response { get; set; }
        public SignatureRequired SignatureRequired { get; set; }

        public TransactionDetails()
        {

        }
    }
}
