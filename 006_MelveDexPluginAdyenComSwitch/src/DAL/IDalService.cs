/*
 * Declares one builder that turns a terminal identifier into a diagnostics request.
 */
using Adyen.Model.TerminalApi.Message;

namespace MelveDex.Plugin.AdyenCom.Switch.DAL
{
    internal interface IDalService
    {
        SaleToPOIRequest CreateDiagnosticsRequest(string terminalId);
    }
}
