/*
 * Builds printable receipts from terminal responses, laying out each line with ReceiptService at a
 * given character width. GetReceipt turns one ResultResponse into a transaction receipt.
 * ProcessZreport reads the batch totals JSON from a closing response and lists them with the
 * response's status fields. ResponseHandler calls GetReceipt twice per transaction, once for the
 * merchant copy and once for the customer copy. GetReceipt borrows ResponseHandler's verification
 * mapping, so both classes print the same method.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.SytaRen.GALVIVO.Responses;
using System;
using System.Globalization;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal class ReceiptHandler : IReceiptHandler
    {
        /// <summary>
        /// Emits a fixed sequence of lines: terminal date, blank, four ID lines, blank, type and
        /// amount, card line, sequence, auth code, verification method, and the copy label. Null
        /// string fields become empty, so their labels still print.
        /// </summary>
        public Receipt GetReceipt(ResultResponse response, ReceiptType type, int width)
        {
            var receipt = new Receipt(type);
            // Created only to reuse GetVerificationMethod for the verification line; its logger is
            // a fresh PluginLogger, not the caller's.
            var responseHandler = new ResponseHandler(new PluginLogger());

            // The terminal date is reformatted when it matches the expected pattern; otherwise it
            // prints as received.
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine(ConvertDateTimeFormat(response.DateTimeTerminal), width) });
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine(string.Empty, width) });
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("Merchant ID: " + (response.MerchantIdIssuer ?? string.Empty), width) });
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("Terminal ID: " + (response.TerminalIdIssuer ?? string.Empty), width) });
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("Internal MID: " + (response.MerchantIdAcquirer ?? string.Empty), width) });
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("Internal TID: " + (response.TerminalIdAcquirer ?? string.Empty), width) });
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine(string.Empty, width) });
            // Amount arrives in minor units and is divided by 100, so 1250 prints as 12.5 followed
            // by the currency code looked up from the numeric currency. The decimal uses the
            // current culture's separator.
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(response.TransactionType ?? string.Empty, (Convert.ToDecimal(response.Amount) / 100).ToString() + " " + CurrencyCodeService.Instance.GetCurrencyCode(Convert.ToString(response.Currency)).ToString(), width) });
            // Three-part alignment: PAN with a trailing space so it never touches the next column,
            // then card input type, then the Conto value.
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine((response.Pan ?? string.Empty) + " ", response.CardInputType ?? string.Empty, response.Conto ?? string.Empty, width) });
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(Convert.ToString($"Seq. ID: {response.SequenceNumber}"), "", width) });
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Auth.Code: " + (response.AuthCode ?? string.Empty), "", width) });
            // Prints the enum name of the mapped verification method, e.g. OnlinePIN, or None when
            // the list is empty or missing.
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(Convert.ToString(responseHandler.GetVerificationMethod(response.CvmTypeList)), "", width) });
            // The ReceiptType name is used as is, giving lines such as "Merchant copy" or
            // "Customer copy".
            receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine($"{type} copy", width) });
            return receipt;
        }

        /// <summary>
        /// Builds a closing report. The BatchTotals object is turned into text and parsed back as
        /// BatchTotals. If BatchTotals is null, the ToString call throws before any line is
        /// written.
        /// </summary>
        public ReportResponse ProcessZreport(ClosingResponse responseObject, ISettingsService settingsService)
        {
            var batchtotalsData = Newtonsoft.Json.JsonConvert.DeserializeObject<BatchTotals>(responseObject.BatchTotals.ToString());
            var response = new ReportResponse {
                Receipt = new Receipt()
            };

            // Uses the same receipt width setting that ResponseHandler passes to GetReceipt.
            var width = settingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.ReceiptLineWidth);

            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("Closing", width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine(string.Empty, width) });
            // Section heading; the two empty parts leave the rest of the line blank.
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Batch Totals: ", "", "", width) });
            // Batch values are printed with Convert.ToString as received. Unlike GetReceipt, they
            // are not scaled by 100.
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Adjustment amount: ", "", Convert.ToString(batchtotalsData.AdjsAmount), width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Adjustment count: ", "", Convert.ToString(batchtotalsData.AdjsCount), width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Batch number: ", "", Convert.ToString(batchtotalsData.BatchNumber), width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Credit amount: ", "", Convert.ToString(batchtotalsData.CreditsAmount), width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Credit count: ", "", Convert.ToString(batchtotalsData.CreditsCount), width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Debit amount: ", "", Convert.ToString(batchtotalsData.DebitsAmount), width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Debit count: ", "", Convert.ToString(batchtotalsData.DebitsCount), width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Shift number: ", "", Convert.ToString(batchtotalsData.ShiftNumber), width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine(string.Empty, width) });
            // Closing status fields from the response itself; nulls print as empty values.
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Transaction type", "", responseObject.TransactionType ?? string.Empty, width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Date and time of server ", "", responseObject.DateTimeServer ?? string.Empty, width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Date and time of terminal", "", responseObject.DateTimeTerminal ?? string.Empty, width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Response code ", "", responseObject.ResponseCode ?? string.Empty, width) });
            response.Receipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Response ", "", responseObject.ResponseMessage ?? string.Empty, width) });

            return response;
        }

        /// <summary>
        /// Reformats "MMM dd, yyyy hh:mm:ss tt" in the invariant culture to day/month/year with a
        /// 24-hour clock, so 02:30:15 PM becomes 14:30 and seconds are dropped. The output's "/" is
        /// the current culture's date separator.
        /// </summary>
        private string ConvertDateTimeFormat(string inputDate)
        {
            if (DateTime.TryParseExact(inputDate, "MMM dd, yyyy hh:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate))
            {
                return parsedDate.ToString("dd/MM/yyyy HH:mm");
            }
            // A value that does not match exactly, including null, is returned unchanged.
            return inputDate;
        }
    }
}
