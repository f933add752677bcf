/*
 * Builds a settlement report from one header response and a list of record responses, all in the
 * same three-character tag format. ProcessReportReceipt splits every response into a tag
 * dictionary and selects the label language from the header and the receipt type. It then prints
 * the header block, followed by one block of sales, refunds, voids and net total per record. It
 * closes with the settlement result from header tag 401. Amount tags are read as cents through
 * GetDecimalValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.GlobalPayments.Standard.Communication.Receipts
{
    internal class ReportHandler : IReportHandler
    {
        private ISettingsService _settingsService;
        private IReceiptFields _receiptFields;
        /// <summary>
        /// Re-read from settings on every access, so a changed line width applies to the next line
        /// built.
        /// </summary>
        private int _receiptWidth => _settingsService.GetValueInt(SettingType.ReceiptLineWidth);

        internal ReportHandler(ISettingsService settingsService, IReceiptFields receiptFieldsLanguage = null)
        {
            _settingsService = settingsService;
            if (receiptFieldsLanguage != null)
            {
                // ProcessReportReceipt replaces this value on every call, so it only matters when
                // the internal helpers are called on their own.
                _receiptFields = receiptFieldsLanguage;
            }
        }

        public Receipt ProcessReportReceipt(List<string> headerList, List<string[]> recordLists, ReceiptType receiptType)
        {
            Receipt report = new Receipt(receiptType);
            Dictionary<string, string> headerTagValuePairs = ReceiptHelper.SplitGlobalPaymentsResponse(headerList);
            List<Dictionary<string, string>> recordTagValuePairsList = new List<Dictionary<string, string>>();
            foreach(string[] records in recordLists)
            {
                recordTagValuePairsList.Add(ReceiptHelper.SplitGlobalPaymentsResponse(records));
            }
            // The language is chosen from the header tags only. For customer-type reports, header
            // tag 303 decides.
            _receiptFields = ReceiptHelper.GetReceiptFieldsInstance(headerTagValuePairs, receiptType, _settingsService);
            AddDateTimeLine(ref report, headerTagValuePairs);

            // Terminal ID (tag 601) and batch number (tag 500) share one line, on the left and
            // right.
            var hostLine = _receiptFields.TerminalID + ":  " + ReceiptHelper.GetValue(headerTagValuePairs, "601");
            var rptBatchNumLine = _receiptFields.BatchNo + ":  " + ReceiptHelper.GetValue(headerTagValuePairs, "500");
            report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(hostLine,rptBatchNumLine,_receiptWidth)));

            var merchNumLine = _receiptFields.MerchantID + ": " + ReceiptHelper.GetValue(headerTagValuePairs, "602");
            report.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(merchNumLine,_receiptWidth)));
            report.Lines.Add(new ReceiptLine());

            var titleLine = _receiptFields.SettlementReport;
            report.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(titleLine,_receiptWidth)) 
            { 
                TextWeight = TextWeight.BOLD,
                TextSize = TextSize.LARGE
            });

            // The demo banner prints only when header tag 600 is exactly "1".
            if (ReceiptHelper.GetValue(headerTagValuePairs, "600") == "1")
            {
                report.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(_receiptFields.DemoMode, _receiptWidth))
                {
                    TextWeight = TextWeight.BOLD,
                    TextSize = TextSize.LARGE
                });
            }

            report.Lines.Add(new ReceiptLine());

            // details table
            foreach(Dictionary<string,string> recordTagValuePairs in recordTagValuePairsList)
            {
                // Each record dictionary produces one block. An empty record list prints no
                // blocks, but the header and settlement lines still appear.
                string salesMemoCount = ReceiptHelper.GetValue(recordTagValuePairs, "505");
                decimal salesAmount = GetDecimalValue(recordTagValuePairs, "504");
                // This overload takes a label, a memo count and an amount. The count is printed as
                // sent and is empty when its tag is missing, while a missing amount shows as zero.
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Sales, salesMemoCount, string.Format("${0:F}", salesAmount), _receiptWidth)));
                decimal salesTips = GetDecimalValue(recordTagValuePairs, "510");
                decimal salesCashbacks = GetDecimalValue(recordTagValuePairs, "512");
                decimal salesSurcharges = GetDecimalValue(recordTagValuePairs, "514");
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine("   " + _receiptFields.Tips, string.Format("${0:F}", salesTips), _receiptWidth)));
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine("   " + _receiptFields.Cashback, string.Format("${0:F}", salesCashbacks), _receiptWidth)));
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine("   " + _receiptFields.Surcharge, string.Format("${0:F}", salesSurcharges),_receiptWidth)));

                string refundMemoCount = ReceiptHelper.GetValue(recordTagValuePairs, "507");
                decimal refundAmount = GetDecimalValue(recordTagValuePairs, "506");
                // The minus sign comes from the format string, not from the value: tag 506 "500"
                // prints as -$5.00 with two decimal digits.
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Refunds, refundMemoCount, string.Format("-${0:F}", refundAmount), _receiptWidth)));
                decimal refundTips = GetDecimalValue(recordTagValuePairs, "540");
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine("   " + _receiptFields.Tips, string.Format("-${0:F}", refundTips), _receiptWidth)));

                string voidMemoCount = ReceiptHelper.GetValue(recordTagValuePairs, "509");
                decimal voidAmount = GetDecimalValue(recordTagValuePairs, "508");
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Voids, voidMemoCount, string.Format("-${0:F}", voidAmount), _receiptWidth)));
                decimal voidTips = GetDecimalValue(recordTagValuePairs, "511");
                decimal voidCashbacks = GetDecimalValue(recordTagValuePairs, "513");
                decimal voidSurcharges = GetDecimalValue(recordTagValuePairs, "515");
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine("   " + _receiptFields.Tips, string.Format("-${0:F}", voidTips), _receiptWidth)));
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine("   " + _receiptFields.Cashback, string.Format("-${0:F}", voidCashbacks), _receiptWidth)));
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine("   " + _receiptFields.Surcharge, string.Format("-${0:F}", voidSurcharges),_receiptWidth)));

                var netMemoCount = ReceiptHelper.GetValue(recordTagValuePairs, "503");
                decimal netAmount = GetDecimalValue(recordTagValuePairs, "502");
                // The net count and amount come straight from tags 503 and 502, not from the
                // figures above.
                report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(_receiptFields.Total, netMemoCount, string.Format("${0:F}", netAmount), _receiptWidth)));
                report.Lines.Add(new ReceiptLine());
            }

            // Must follow the record blocks so the result sits just above the end-of-report
            // banner.
            AddSettlementSuccessIndicator(ref report, headerTagValuePairs);
            report.Lines.Add(new ReceiptLine());
            report.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(_receiptFields.EndOfReport,_receiptWidth)) 
            { 
                TextWeight = TextWeight.BOLD,
                TextSize = TextSize.LARGE
            });

            report.Lines.Add(new ReceiptLine());
            report.Lines.Add(new ReceiptLine());
            report.Mandatory = true;

            return report;
        }

        /// <summary>
        /// Unlike the receipt, the date line is skipped when tag 102 or 103 is missing. Present but
        /// malformed values still make ParseExact throw. Tag 102 is yyMMdd and tag 103 is HHmmss,
        /// and the output is MM/dd/yy and HH:mm:ss.
        /// </summary>
        internal void AddDateTimeLine(ref Receipt report, Dictionary<string,string> tagValuePairs)
        {
            var firstResponseDateStr = ReceiptHelper.GetValue(tagValuePairs,"102");
            var firstResponseTimeStr = ReceiptHelper.GetValue(tagValuePairs, "103");
            if (string.IsNullOrEmpty(firstResponseDateStr) || string.IsNullOrEmpty(firstResponseTimeStr))
            {
                return;
            }
            var dt = DateTime.ParseExact(firstResponseDateStr + firstResponseTimeStr, "yyMMddHHmmss", null);
            var date = dt.ToString("MM/dd/yy", CultureInfo.InvariantCulture);
            var time = dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            report.Lines.Add(new ReceiptLine(ReceiptService.AlignLine(date,time,_receiptWidth)));
        }

        /// <summary>
        /// Success wording prints only when tag 401 is exactly "000". Any other value, including a
        /// missing tag, prints the failure wording followed by that code.
        /// </summary>
        internal void AddSettlementSuccessIndicator(ref Receipt report, Dictionary<string,string> tagValuePairs)
        {
            var settlementCode = ReceiptHelper.GetValue(tagValuePairs, "401");
            if (settlementCode == "000")
            {
                report.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(_receiptFields.SettlementSuccess, _receiptWidth)));
                report.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(settlementCode + " " + _receiptFields.Accepted,_receiptWidth)));
                return;
            }
            report.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(_receiptFields.SettlementFail,_receiptWidth)));
            report.Lines.Add(new ReceiptLine(ReceiptService.CenterLine(settlementCode + " " + _receiptFields.Failed,_receiptWidth)));
        }

        /// <summary>
        /// Reads a tag as cents and returns currency units: "1250" gives 12.50, and an empty or
        /// missing tag gives 0. Non-numeric text throws in Convert.ToDecimal, which parses with the
        /// current culture.
        /// </summary>
        internal decimal GetDecimalValue(Dictionary<string,string> tagValuePairs, string tag)
        {
            var valStr = ReceiptHelper.GetValue(tagValuePairs, tag);
            if (string.IsNullOrEmpty(valStr))
            {
                return 0.0m; 
            }
            return Convert.ToDecimal(valStr) / 100.0m;
        }
    }
}
