/*
 * Declares how a ResultResponse becomes a Receipt of a given type and width, and how a
 * ClosingResponse becomes a ReportResponse using settings.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.SytaRen.GALVIVO.Responses;
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal interface IReceiptHandler
    {
        Receipt GetReceipt(ResultResponse response, ReceiptType type, int width);

        ReportResponse ProcessZreport(ClosingResponse responseObject, ISettingsService settingsService);
    }
}
