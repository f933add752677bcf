/*
 * Builds request strings for the terminal. Each request starts with a five-field header of
 * customer, store and POS numbers from settings, the staff id and a fixed "P-1234", then adds an
 * operation code and its own fields. Fields are joined with semicolons and wrapped between STX and
 * ETX by ConstructRequest. Settings are re-read on every request, so changes apply without
 * rebuilding the handler. Voids recover the original reference and transaction type from the
 * stored AdditionalId.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System.Linq;
using System.Collections.Generic;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.LorneDex
{
    class RequestHandler
    {
        private readonly ISettingsService _settingsService;
        private string customerNumber => _settingsService.GetValueInt(SettingType.MerchantID).ToString();
        private string storeNumber => _settingsService.GetValueInt(SettingType.DepartmentId).ToString();
        private string posNumber => _settingsService.GetValueInt(SettingType.POSId).ToString();

        /// <summary>
        /// Report codes are offset from the ReportDetails setting: a value of 1 gives "31" for a Z
        /// report and "21" for an X report.
        /// </summary>
        private string zReportType => (_settingsService.GetValueInt(SettingType.ReportDetails) + 30).ToString();
        private string xReportType => (_settingsService.GetValueInt(SettingType.ReportDetails) + 20).ToString();

        public RequestHandler(ISettingsService ss)
        {
            _settingsService = ss;
        }
        /// <summary>
        /// Produces the header, "46", the amount in cents and two empty fields: nine fields joined
        /// by eight semicolons.
        /// </summary>
        public string CreatePurchaseRequest(PurchaseRequest request)
        {
            var message = CreateRequestHeader(request.StaffId ?? "");
            message.Add("46");
            message.Add(GetAmount(request.AmountBreakdown.TotalAmount));
            message.Add("");
            message.Add("");

            return ConstructRequest(string.Join(";", message));
        }

        /// <summary>
        /// Puts the original EFT transaction id in the thirteenth field, after five empty ones; a
        /// null id becomes an empty field.
        /// </summary>
        public string CreateRefundRequest(RefundRequest request)
        {
            var message = CreateRequestHeader(request.StaffId ?? "");
            message.Add("2");
            message.Add(GetAmount(request.AmountBreakdown.TotalAmount)); //this might change if there were more requests in the future
            message.Add("");
            message.Add("");
            message.Add("");
            message.Add("");
            message.Add("");
            message.Add(request.OriginalIds.EFTTransactionId ?? "");
            message.Add("");

            return ConstructRequest(string.Join(";", message));
        }

        public string CreateVoidRequest(VoidRequest request)
        {
            (string numOpCo, TransactionType type) = GetNumOpCoAndTypeFromAdditionalId(request.OriginalIds.AdditionalId);
            // Only a stored Refund type selects "12"; any other type, including the fallback
            // Purchase, gives "11".
            string voidType = type == TransactionType.Refund ? "12" : "11";
            var message = CreateRequestHeader(request.StaffId ?? "");
            message.Add(voidType);
            message.Add(GetAmount(request.AmountBreakdown.TotalAmount));
            message.Add(numOpCo ?? "");
            message.Add(request.OriginalIds.EFTTransactionId ?? "");
            message.Add(""); //this is for the ticket number used in aev

            return ConstructRequest(string.Join(";", message));
        }



        public string CreateGetLastTransactionRequest()
        {
            var message = CreateRequestHeader("");
            message.Add("42");

            return ConstructRequest(string.Join(";", message));
        }

        public string CreateZReportRequest()
        {
            var message = CreateRequestHeader("");
            message.Add(zReportType);

            return ConstructRequest(string.Join(";", message));
        }

        public string CreateXReportRequest()
        {
            var message = CreateRequestHeader("");
            message.Add(xReportType);

            return ConstructRequest(string.Join(";", message));
        }



        private static string ConstructRequest(string message)
        {
            return ControlCharacter.STX.ToString() +
                        message + ControlCharacter.ETX.ToString();
        }

        /// <summary>
        /// Converts to whole cents, truncating toward zero: 12.345 becomes 1234.5 and then 1234.
        /// </summary>
        private static string GetAmount(decimal amount)
        {
            return ((int)(amount * 100)).ToString();

        }

        private List<string> CreateRequestHeader(string staffId)
        {
            return new List<string> { customerNumber, storeNumber, posNumber, staffId, "P-1234" }; //fourth placeholder is for the operator/termianl id.
        }

        /// <summary>
        /// Splits "ref,Type" at commas. "A1,Refund" yields ("A1", Refund), "A1,Bogus" yields ("A1",
        /// Purchase) because TryParse fails, and "A1" with no comma is returned whole with
        /// Purchase.
        /// </summary>
        private (string, TransactionType) GetNumOpCoAndTypeFromAdditionalId(string additionalId)
        {
            string numOpCo = "";

            if (additionalId.Contains(','))
            {
                var additionalIds = additionalId.Split(',');

                if (additionalIds.Length >= 2)
                {
                    numOpCo = additionalIds[0];
                    TransactionType type = TransactionType.Purchase;
                    // Enum.TryParse here is case-sensitive and also accepts numeric strings, so
                    // "1" parses to the member with that value.
                    if (Enum.TryParse(additionalIds[1], out type))
                        return (numOpCo, type);
                }
            }
            else
            {
                numOpCo = additionalId;
            }

            return (numOpCo, TransactionType.Purchase);
        }
    }
}
