/*
 * Declares conversion of a TransactionResult, paired with its originating request, into
 * transaction or report responses.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Alreza.Contracts;

namespace MelveDex.Plugin.Alreza;

internal interface IResponseHandler
{
    TransactionResponse ProcessResponse(TransactionResult response, BaseRequest request);
    ReportResponse ProcessReportResponse(TransactionResult result, Request request);
}
