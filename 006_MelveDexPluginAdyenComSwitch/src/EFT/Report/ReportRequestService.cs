/*
 * Builds the three Terminal API requests used around reporting: a sale reconciliation for the Z
 * report, a totals query for the X report, and a login. Each method starts from the base service's
 * default request and then sets the header category together with the matching payload, so the
 * category and the payload always agree. The settings service supplies the terminal ID,
 * manufacturer and version when each request is built, so the values used are the ones current at
 * that moment.
 */
using System;
using System.Globalization;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Report
{
    internal class ReportRequestService : IReportRequestService
    {
        private readonly ISettingsService _settingsService;
        private readonly IBaseRequestService _baseRequestService;

        public ReportRequestService(ISettingsService settingsService, IBaseRequestService baseRequestService)
        {
            _settingsService = settingsService;
            _baseRequestService = baseRequestService;
        }

        /// <summary>
        /// The Z report asks the terminal to reconcile sale totals. The matching
        /// ReconciliationResponse is later labelled ZReport by the response service.
        /// </summary>
        public SaleToPOIRequest ConstructZReportRequest()
        {
            var saleToPoiRequest = _baseRequestService.DefaultRequest();
            saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.Reconciliation;
            saleToPoiRequest.MessagePayload = new ReconciliationRequest
            {
                ReconciliationType = ReconciliationType.SaleReconciliation
            };
            return saleToPoiRequest;
        }

        /// <summary>
        /// The X report restricts totals to the one terminal whose POIID comes from the TerminalID
        /// setting.
        /// </summary>
        public SaleToPOIRequest ConstructXReportRequest()
        {
            var saleToPoiRequest = _baseRequestService.DefaultRequest();
            saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.GetTotals;
            saleToPoiRequest.MessagePayload = new GetTotalsRequest
            {
                TotalFilter = new TotalFilter
                {
                    POIID = _settingsService.GetValueString(SettingType.TerminalID)
                }
            };
            return saleToPoiRequest;
        }

        /// <summary>
        /// Login sends the local clock time and the UI culture's two-letter language code, for
        /// example "en" under an English UI culture.
        /// </summary>
        public SaleToPOIRequest ConstructLoginRequest()
        {
            var saleToPoiRequest = _baseRequestService.DefaultRequest();
            saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.Login;
            saleToPoiRequest.MessagePayload = new LoginRequest
            {
                DateTime = DateTime.Now,
                SaleSoftware = new SaleSoftware
                {
                    ManufacturerID = _settingsService.GetValueString(SettingType.ApplicationManufacturer),
                    ApplicationName = "MelveDex",
                    SoftwareVersion = _settingsService.GetValueString(SettingType.Version),
                    CertificationCode = ""
                },
                OperatorLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
            };
            return saleToPoiRequest;
        }
    }
}
