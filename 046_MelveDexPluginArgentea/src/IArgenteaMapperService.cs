/*
 * Contract for parsing each operation's raw ';'-separated reply into an ArgenteaResponse, one
 * method per operation; ArgenteaMapperService implements it and ResponseHandler calls it.
 */
namespace MelveDex.Plugin.Argentea
{
    internal interface IArgenteaMapperService
    {
        ArgenteaResponse PurchaseArgenteaResponse(string cMsg);
        ArgenteaResponse RefundArgenteaResponse(string response);
        ArgenteaResponse VoidArgenteaResponse(string response);
        ArgenteaResponse RePrintArgenteaResponse(string response);
        ArgenteaResponse GetLastTransArgenteaResponse(string response);
        ArgenteaResponse XReportArgenteaResponse(string response);
        ArgenteaResponse ZReportArgenteaResponse(string response);
    }
}
