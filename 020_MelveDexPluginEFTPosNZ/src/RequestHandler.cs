/*
 * Builds the request frames sent to the terminal as strings. Each builder collects fields in a
 * list: an id, a type code, the timeout setting, then type-specific values. It joins them with
 * commas and passes the result to ConstructRequest, which wraps it in STX and ETX and appends one
 * LRC character. Amounts go through CreateAmount, which gives fixed-width text with two decimals.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.EFTPosNZ
{
    class RequestHandler
    {
        /// <summary>
        /// CSH is chosen when the whole total is cashback and not zero, or when AdditionalId is
        /// already "CSH"; otherwise the type is PUR. Example: total 50 with cashback 50 gives CSH
        /// with one amount, "000050.00". Total 80 with cashback 20 gives PUR with "000060.00" then
        /// "000020.00". Total 0 with cashback 0 gives PUR with two zero amounts.
        /// </summary>
        public static string CreatePurchaseRequest(PurchaseRequest request, ISettingsService ss)
        {
            List<string> purchaseValues = new List<string>();
            var timeout = ss.GetValueInt(SettingType.TimeoutValue);
            var surchargeEnabled = ss.GetValueBool(SettingType.EnableSurcharge);
            purchaseValues.Add(request.TransactionId);
            if ((request.AmountBreakdown.TotalAmount == request.AmountBreakdown.CashbackAmount && request.AmountBreakdown.TotalAmount != decimal.Zero) || request.OriginalIds.AdditionalId == "CSH")
            {
                purchaseValues.Add("CSH");
                purchaseValues.Add(timeout.ToString()); //ConnectTimelimit
                purchaseValues.Add(CreateAmount(request.AmountBreakdown.CashbackAmount));
            }
            else
            {
                purchaseValues.Add("PUR");
                purchaseValues.Add(timeout.ToString()); //ConnectTimelimit
                decimal amount = request.AmountBreakdown.TotalAmount - request.AmountBreakdown.CashbackAmount;
                purchaseValues.Add(CreateAmount(amount));
                purchaseValues.Add(CreateAmount(request.AmountBreakdown.CashbackAmount));
            }

            purchaseValues.Add(string.Empty);

            if (!surchargeEnabled) // In some countries, it's not allowed to skip surcharge request. Add surcharge disable setting for countries, where it's allowed for the merchant to change
            {
                // The two flag strings differ only in their first character.
                purchaseValues.Add("YYYNYY");
            }
            else
            {
                purchaseValues.Add("NYYNYY");
            }
            
            purchaseValues.Add(""); // TippingAndCashout flag
            purchaseValues.Add("");
            purchaseValues.Add(""); // Manual entry P2PE device serial number (Track 2 data entry on Pinpad or Point of Sale)
            return ConstructRequest(string.Join(",", purchaseValues));
        }

        /// <summary>
        /// Uses the same layout as a purchase but sends one amount, the full total; the request's
        /// cashback is not sent. It ends with one trailing empty field fewer than the purchase
        /// frame.
        /// </summary>
        public static string CreateRefundRequest(RefundRequest request, ISettingsService ss)
        {
            var surchargeEnabled = ss.GetValueBool(SettingType.EnableSurcharge);
            var timeout = ss.GetValueInt(SettingType.TimeoutValue);
            List<string> refundValues = new List<string>();
            refundValues.Add(request.TransactionId);
            refundValues.Add("REF");
            refundValues.Add(timeout.ToString()); //ConnectTimelimit
            refundValues.Add(CreateAmount(request.AmountBreakdown.TotalAmount));
            refundValues.Add(string.Empty);
            if (!surchargeEnabled)
            {
                refundValues.Add("YYYNYY");
            }
            else
            {
                refundValues.Add("NYYNYY");
            }
            refundValues.Add(""); // TippingAndCashout flag
            refundValues.Add("");
            return ConstructRequest(string.Join(",", refundValues));
        }

        /// <summary>
        /// Only the first entry of verifications is read, so an empty list throws
        /// ArgumentOutOfRangeException. Its value, parsed as a boolean, becomes YES or NO.
        /// </summary>
        public static string CreateSignatureVerificationRequest(List<Verification> verifications, TransactionIdentification ids, ISettingsService ss)
        {
            var timeout = ss.GetValueInt(SettingType.TimeoutValue);
            List<string> signatureValues = new List<string>();
            signatureValues.Add(ids.TransactionId);
            signatureValues.Add("SIG");
            signatureValues.Add(timeout.ToString()); //ConnectTimelimit
            if (VerificationService.ParseBoolean(verifications[0].Value))
            {
                signatureValues.Add("YES");
            }
            else
            {
                signatureValues.Add("NO");
            }
            return ConstructRequest(string.Join(",", signatureValues));
        }

        public static string CreateReprintRequest(ISettingsService ss)
        {
            var timeout = ss.GetValueInt(SettingType.TimeoutValue);
            List<string> reprintValues = new List<string>();
            // Each call draws its own nine-digit random id and uses it both as the frame id and as
            // the last field.
            var transactionId = Helpers.GetRandomDigits(9).ToString();
            reprintValues.Add(transactionId);
            reprintValues.Add("REP");
            reprintValues.Add(timeout.ToString()); //ConnectTimelimit
            reprintValues.Add("NYYNYY"); // NoDisplay mode for third party. 
            reprintValues.Add(transactionId);
            return ConstructRequest(string.Join(",", reprintValues));
        }

        /// <summary>
        /// The caller's sessionId becomes the frame id, and every field after the timeout is fixed.
        /// </summary>
        public static string CreateZReportRequest(string sessionId, ISettingsService ss)
        {
            var timeout = ss.GetValueInt(SettingType.TimeoutValue);
            List<string> endOfSessionValues = new List<string>();
            endOfSessionValues.Add(sessionId);
            endOfSessionValues.Add("SET");
            endOfSessionValues.Add(timeout.ToString()); //ConnectTimelimit
            endOfSessionValues.Add("");
            endOfSessionValues.Add("YYYNYY");
            endOfSessionValues.Add("");
            return ConstructRequest(string.Join(",", endOfSessionValues));
        }

        /// <summary>
        /// Formats the amount with two decimals, turns a comma decimal separator into a dot, then
        /// left-pads with '0' to at least nine characters. Example: 12.5 gives "12.50", then
        /// "000012.50". A value already ten characters long, such as 1234567.89, is left as is
        /// rather than cut.
        /// </summary>
        private static string CreateAmount(decimal amount)
        {
            string str = string.Format("{0:0.00}", amount).Replace(',', '.');
            while(str.Length < 9)
            {
                str = '0' + str;
            }
            return str;
        }

        /// <summary>
        /// A three-field frame keyed by the caller's sessionId.
        /// </summary>
        public static string CreateCancelRequest(ISettingsService ss, string sessionId) // Cancel button pressed on terminal when in purchase/refund
        {
            var timeout = ss.GetValueInt(SettingType.TimeoutValue);
            List<string> cancelValues = new List<string>();
            cancelValues.Add(sessionId);
            cancelValues.Add("CAN");
            cancelValues.Add(timeout.ToString()); //ConnectTimelimit
            return ConstructRequest(string.Join(",", cancelValues));
        }

        /// <summary>
        /// Uses a random six-digit id, and the fields after the timeout are fixed. InitAsync sends
        /// this frame and reads its answer with DAL.ReceivePollAsync.
        /// </summary>
        public static string CreatePingRequest(ISettingsService ss)
        {
            string randomString = Helpers.GetRandomDigits(6).ToString();
            var timeout = ss.GetValueInt(SettingType.TimeoutValue);
            List<string> pingValues = new List<string>();
            pingValues.Add(randomString);
            pingValues.Add("POL");
            pingValues.Add(timeout.ToString()); //ConnectTimelimit
            pingValues.Add("2.8"); //ThirdPartyVersion
            pingValues.Add("Sample Vendor");
            pingValues.Add("1.2.34");
            pingValues.Add("");
            pingValues.Add("N");
            pingValues.Add("");
            pingValues.Add("N");
            return ConstructRequest(string.Join(",", pingValues));
        }

        /// <summary>
        /// The LRC covers the whole framed string, STX and ETX included, and is appended as one
        /// character. Example: "1,CAN,30" becomes STX, "1,CAN,30", ETX, then the LRC.
        /// </summary>
        private static string ConstructRequest(string message)
        {
            string pre = $"{ControlCharacter.STX}{message}{ControlCharacter.ETX}";
            return pre + ControlCharacter.CalculateLRC(pre);
        }

    }
}
