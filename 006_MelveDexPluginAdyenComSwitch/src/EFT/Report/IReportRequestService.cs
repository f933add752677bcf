/*
 * Declares builders for the Z report, X report and login terminal requests. None of them takes an
 * argument.
 */
using Adyen.Model.TerminalApi.Message;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Report
{
    internal interface IReportRequestService
    {
        SaleToPOIRequest ConstructZReportRequest();
        SaleToPOIRequest ConstructXReportRequest();
        SaleToPOIRequest ConstructLoginRequest();
    }
}
