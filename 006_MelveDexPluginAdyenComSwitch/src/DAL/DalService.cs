/*
 * Builds the terminal diagnosis request that DalSwitch sends, using the configured SaleId and a
 * caller-supplied terminal id.
 */
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Switch.DAL
{
    internal class DalService : IDalService
    {
        private readonly ISettingsService _settingsService;
        public DalService(ISettingsService settingsService) 
        {
            _settingsService = settingsService;
        }
        /// <summary>
        /// Each call gets a fresh random 8-digit ServiceID; POIID addresses the terminal to be
        /// checked.
        /// </summary>
        public SaleToPOIRequest CreateDiagnosticsRequest(string terminalId)
        {
            SaleToPOIRequest diagnosticsRequest = new SaleToPOIRequest();
            diagnosticsRequest.MessageHeader = new MessageHeader
            {
                MessageClass = MessageClassType.Service,
                MessageType = MessageType.Request,
                MessageCategory = MessageCategoryType.Diagnosis,
                ServiceID = Helpers.GetRandomDigits(8),
                SaleID = _settingsService.GetValueString(SettingType.SaleId),
                POIID = terminalId
            };

            // Requesting host diagnosis lets the reply carry HostStatus, which
            // DalSwitch.DiagnosticsAsync evaluates first.
            diagnosticsRequest.MessagePayload = new DiagnosisRequest
            {
                HostDiagnosisFlag = true
            };
            return diagnosticsRequest;
        }
    }
}
