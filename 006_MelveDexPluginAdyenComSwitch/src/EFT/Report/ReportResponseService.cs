/*
 * Turns terminal replies for reporting and login into results for the caller.
 * ProcessReportResponse accepts either a totals reply or a reconciliation reply, checks its
 * result, and lays out every transaction total as aligned receipt lines. It tags the receipt as an
 * X or a Z report by payload type. IsLoginRequired and CheckIfLoginSuccess support a login step:
 * the first detects a reply refused because the terminal is logged out, and the second throws
 * unless a login reply reports success. Failures are logged and raised as EFTException.
 */
using System.Collections.Generic;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Report
{
    internal class ReportResponseService : IReportResponseService
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IBaseResponseService _baseResponseService;

        /// <summary>
        /// The width is read from settings on every access, so a changed ReceiptLineWidth applies
        /// to the next report without rebuilding the service.
        /// </summary>
        private int ReceiptWidth => _settingsService.GetValueInt(SettingType.ReceiptLineWidth);

        public ReportResponseService(ISettingsService settingsService, IPluginLogger pluginLogger, IBaseResponseService baseResponseService)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            _baseResponseService = baseResponseService;
        }

        /// <summary>
        /// The payload type decides the report kind: a GetTotalsResponse becomes an X report and a
        /// ReconciliationResponse becomes a Z report. Any other payload is logged and raised as
        /// UnableToProcessResponse.
        /// </summary>
        public ReportResponse ProcessReportResponse(SaleToPOIResponse saleToPoiResponse)
        {
            if (saleToPoiResponse.MessagePayload is GetTotalsResponse getTotalsResponse)
            {
                EnsureResponseSuccess(getTotalsResponse.Response);
                return ProcessReport(getTotalsResponse, ReceiptWidth);
            }
            if (saleToPoiResponse.MessagePayload is ReconciliationResponse reconciliationResponse)
            {
                EnsureResponseSuccess(reconciliationResponse.Response);
                return ProcessReport(reconciliationResponse, ReceiptWidth);
            }

            _pluginLogger.Log(LoggingLevel.ERROR, $"Received unexpected response from the device, got: {saleToPoiResponse.MessagePayload.GetType()} Expected: ReconciliationResponse");
            throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal");
        }

        /// <summary>
        /// Only totals and reconciliation payloads are examined; for any other payload, the freshly
        /// created Response is tested instead. A matching payload whose Response is null yields
        /// false rather than throwing.
        /// </summary>
        public bool IsLoginRequired(SaleToPOIResponse saleToPoiResponse)
        {
            var response = new Response();
            if (saleToPoiResponse.MessagePayload is GetTotalsResponse getTotalsResponse)
            {
                response = getTotalsResponse.Response;
            }
            if (saleToPoiResponse.MessagePayload is ReconciliationResponse reconciliationResponse)
            {
                response = reconciliationResponse.Response;
            }

            if (response == null)
            {
                return false;
            }

            return response.ErrorCondition == ErrorConditionType.LoggedOut;
        }

        /// <summary>
        /// Anything other than a LoginResponse whose Result is Success, including a different
        /// payload type, is logged with the additional response text and raised as HostConnection.
        /// </summary>
        public void CheckIfLoginSuccess(SaleToPOIResponse saleToPoiResponse)
        {
            var isResultSuccess = false;
            if (saleToPoiResponse.MessagePayload is LoginResponse loginResponse)
            {
                isResultSuccess = loginResponse.Response.Result == ResultType.Success;
            }

            if (isResultSuccess) return;
            _pluginLogger.Log(LoggingLevel.ERROR, "Log-in failed. Reason: " + _baseResponseService.GetAdditionalResponseString(saleToPoiResponse));
            throw new EFTException(EFTException.EFTErrorCode.HostConnection, "Log-in failed.");
        }

        private ReportResponse ProcessReport(ReconciliationResponse reconciliationResponse, int receiptWidth)
        {
            var reportResponse = GenerateReportResponse(reconciliationResponse.TransactionTotals, receiptWidth);
            reportResponse.Receipt.ReceiptType = ReceiptType.ZReport;

            return reportResponse;
        }

        private ReportResponse ProcessReport(GetTotalsResponse getTotalsResponse, int receiptWidth)
        {
            var reportResponse = GenerateReportResponse(getTotalsResponse.TransactionTotals, receiptWidth);
            reportResponse.Receipt.ReceiptType = ReceiptType.XReport;

            return reportResponse;
        }

        /// <summary>
        /// Each total yields three header lines and a blank line, then four lines per payment
        /// total, then a dash separator as wide as the receipt. For example, one total with two
        /// payment totals at width 40 gives 4 + 8 + 1 = 13 lines, the last being 40 dashes. Null or
        /// empty totals return a ReportResponse built without setting a receipt.
        /// </summary>
        private ReportResponse GenerateReportResponse(TransactionTotals[] transactionTotals, int receiptWidth)
        {
            if (transactionTotals == null || transactionTotals.Length == 0)
            {
                return new ReportResponse();
            }
            var receipt = new Receipt();
            foreach (var transactionTotal in transactionTotals)
            {
                receipt.Lines.AddRange(new List<ReceiptLine>
                {
                    new ReceiptLine{Line = ReceiptService.AlignLine("Payment instrument type:", transactionTotal.PaymentInstrumentType.ToString(), receiptWidth)},
                    new ReceiptLine{Line= ReceiptService.AlignLine("Card brand:", transactionTotal.CardBrand, receiptWidth)},
                    new ReceiptLine{Line =ReceiptService.AlignLine("Payment currency:", transactionTotal.PaymentCurrency, receiptWidth)},
                    new ReceiptLine()
                });
                foreach (var paymentTotal in transactionTotal.PaymentTotals)
                {
                    receipt.Lines.AddRange(new List<ReceiptLine>
                    {
                        new ReceiptLine{Line = ReceiptService.AlignLine("   Transaction type:", paymentTotal.TransactionType.ToString(), receiptWidth)},
                        new ReceiptLine{Line = ReceiptService.AlignLine("   Transaction count:", paymentTotal.TransactionCount.ToString(), receiptWidth)},
                        new ReceiptLine{Line = ReceiptService.AlignLine("   Transaction amount:", paymentTotal.TransactionAmount.ToString(), receiptWidth)},
                        new ReceiptLine()
                    });
                }
                receipt.Lines.Add(new ReceiptLine { Line = new string('-', receiptWidth) });
            }

            return new ReportResponse
            {
                Receipt = receipt
            };
        }

        /// <summary>
        /// The property pattern also matches a null response, so a missing Response counts as
        /// failure. The base service handles the error condition first; if that call returns, a
        /// HostConnection EFTException is thrown.
        /// </summary>
        private void EnsureResponseSuccess(Response response)
        {
            if (response is not { Result: ResultType.Success })
            {
                _baseResponseService.HandleResponseErrorCondition(response);
                throw new EFTException(EFTException.EFTErrorCode.HostConnection, "Unable to process the request");
            }
        }
    }
}
