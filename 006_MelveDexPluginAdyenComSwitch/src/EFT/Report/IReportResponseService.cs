/*
 * Declares how report responses are handled: turning one into a report response, testing whether a
 * login is needed, and checking a login response.
 */
using Adyen.Model.TerminalApi;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Report
{
    internal interface IReportResponseService
    {
        ReportResponse ProcessReportResponse(SaleToPOIResponse saleToPoiResponse);
        bool IsLoginRequired(SaleToPOIResponse saleToPoiResponse);
        void CheckIfLoginSuccess(SaleToPOIResponse saleToPoiResponse);
    }
}
