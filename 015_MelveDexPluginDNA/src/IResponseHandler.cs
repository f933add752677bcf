/*
 * Maps DNA results to domain TransactionResponse objects. Typed TransactionDetails are handled for
 * any BaseRequest, with settings available. Void and last-transaction results arrive as untyped
 * objects.
 */
namespace MelveDex.Plugin.DNA
{
    using Domain;
    using Domain.EFT;

    using RestSharp;

    using Responses;
    using TransactionDetails = MelveDex.Plugin.DNA.Responses.TransactionDetails;

    internal interface IResponseHandler
    {
        TransactionResponse ProcessTransactionResponse(
            TransactionDetails responseObject,
            BaseRequest lsRequest,
            ISettingsService settingsService);

        TransactionResponse ProcessVoidResponse(
            object responseObject,
            VoidRequest voidRequest);

        TransactionResponse ProcessGetLastTransactionResponse(
            object responseObject);

        /// <summary>
        /// Turns a raw REST response into a StartTransaction, kept apart from the final transaction
        /// mapping.
        /// </summary>
        StartTransaction ProcessRestResponse(
            IRestResponse response);
    }
}
