using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Globalization;
using System.Linq;
using static MelveDex.Plugin.Ixdara.UK.Standard.Communication.Constants;

namespace MelveDex.Plugin.Ixdara.UK.Standard
{
    class RequestHandler
    {
        public static string CreatePairRequest(string userName, string passWord)
        {
            return "L2" + "," + userName + "," + passWord + ",";
        }

        public static string CreateUnPairRequest()
        {
            return "O,0";
        }

        /// <summary>
        /// Used to confirm/deny a request from the administator (ActionIds.VoidLastTransaction).
        /// </summary>
        /// <param name="actionId">Void done</param>
        /// <param name="adminKey">The admin key used to void last transaction</param>
        /// <returns></returns>
        public static string CreateAdminConfirmationRequest(ActionIds actionId, string adminKey)
        {
            // The :d format writes the enum's numeric value, not its name.
            return $"CONTTXN,{actionId:d},MGRPIN={adminKey}";
        }

        /// <summary>
        /// Used for card pay/card refund where the customer can decide of they want to receive cashback (and how much). 
        /// Used after normal request 
        /// </summary>
        /// <param name="actionId">Must be ActionIds.ContinueTransaction</param>
        /// <param name="cashbackAmount">the chosen cashback amount. can be 0.00</param>
        /// <returns></returns>
        public static string CreateContinueTransactionRequest(ActionIds actionId, decimal cashbackAmount)
        {
            // The amount is formatted with the invariant culture, so the decimal separator is
            // always a dot and no extra comma field is added to the command.
            return $"CONTTXN,{actionId:d},CASHBACK={cashbackAmount.ToString("0.00", CultureInfo.InvariantCulture)}";
        }

        /// <summary>
        /// CONTTXN,&lt;Command&gt;,&lt;Param1&gt;
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public static string CreateContinueTransactionRequest(ActionIds actionId = ActionIds.ContinueTransaction)
        {
            return $"CONTTXN,{actionId:d}";
        }

        public static string CreateContinueTransactionRequest(ActionIds actionId, string voiceReferalCode)
        {
            if(actionId == ActionIds.VoiceReferralRejected)
            {
                //rejected
                return $"CONTTXN,{actionId:d}";
            }
            else
            {
                //approved
                return $"CONTTXN,{actionId:d},AUTHCODE={voiceReferalCode}";
            }
        }

        public static string CreatePurchaseRequest(PurchaseRequest request, int accountOnFileSetting, PluginLogger pluginLogger)
        {
            string[] strings = CreateBaseTransactionRequest(request, accountOnFileSetting, pluginLogger);
            // Index 2 holds the transaction type code: 01 for purchase, 02 for refund.
            strings[2] = "01";

            return string.Join(",", strings);
        }

        public static string CreateRefundRequest(RefundRequest request, int accountOnFileSetting, PluginLogger pluginLogger)
        {
            string[] strings = CreateBaseTransactionRequest(request, accountOnFileSetting, pluginLogger);
            strings[2] = "02";

            return string.Join(",", strings);
        }

        /// <summary>
        /// Used to find out the status about the last transaction. 
        /// </summary>
        /// <returns>
        /// No need for parse.
        /// </returns>
        public static string CreateGetLastTransactionRequest()
        {
            return "GETLASTTXN";
        }

        public static string CreateClearOfflineTransactionsRequest()
        {
            return "OLS,";
        }

        public static string CreateGetReceiptRequest(ReceiptType type)
        {
            // (api.devdocs.io/ixdaracoa/api/commands#command_ids_contd)
            // (api.devdocs.io/ixdaracoa/api/transactions#command_ids)
            // Read for details about how to use responses.
            string request = "REP,";
            // Merchant and Customer use codes 101 and 102, while the Last variants use 1 and 2.
            // Any other type returns an empty string rather than throwing.
            switch (type)
            {
                case ReceiptType.Merchant: request += "101"; break;
                case ReceiptType.Customer: request += "102"; break;
                case ReceiptType.XReport: request += "1"; break;
                case ReceiptType.ZReport: request += "2"; break;
                default: request = ""; break;
            }

            return request;
        }

        private static string[] CreateBaseTransactionRequest(BaseRequest request, int accountOnFileSetting, PluginLogger pluginLogger)
        {
            // trans-type,key-sent,EMV-fallback,manual-entry,NOS-merchant,TMS-ID,subtotal,tax,tip,clerkID,
            // invoice,purchase-order,authorisation-code,AVS-parameters,AVS-ZIP,CVC1-track3,odd-even-parity-for-track2,
            // odd-even-parity-for-track-1,MacKey,pinkey,CVC2,expiration-date,PAN,track-3,track-2,track-1,Cashback-amount,
            // tax-indicator,Shared Vendor Tender ID,Reserved for future,Retain on fail flag

            if (request.AmountBreakdown == null || request.AmountBreakdown.TotalAmount <= 0)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Amount is missing");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "Amount is missing");
            }

            // The array has 28 slots and every slot not set here stays null. string.Join writes
            // null as an empty field, so the command always has exactly 28 comma-separated
            // positions.
            string[] strings = new string[28];
            strings[0] = "T";
            
            if (request.ManualEntry)
            {
                // Field 3 is "1000" for manual card entry and "0000" otherwise.
                strings[3] = "1000"; 
            }
            else
            {
                strings[3] = "0000";
            }

            // Uses the invariant culture so the decimal separator is always a dot, for example
            // 12.5 becomes "12.50".
            strings[10] = request.AmountBreakdown.TotalAmount.ToString("0.00", CultureInfo.InvariantCulture);

            // The transaction id goes into slot 22 and the account-on-file setting into slot 26.
            // These positions are fixed by the field order the terminal expects.
            strings[22] = request.TransactionId;
            strings[26] = accountOnFileSetting.ToString();

            return strings;
        }
    }
}
