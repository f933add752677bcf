/*
 * Declares the mapping of terminal responses to the domain TransactionResponse. It takes either a
 * ResultResponse with its originating BaseRequest and settings, or an untyped last-transaction
 * result.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.SytaRen.GALVIVO.Responses;
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal interface IResponseHandler
    {
        TransactionResponse ProcessTransactionResponse(
            ResultResponse responseObject,
            BaseRequest lsRequest,
            ISettingsService settingsService);

        TransactionResponse ProcessGetLastTransactionResponse(
            object responseObject);
    }
}
