/*
 * Holds the bank id, refund id, receipt id and installment count that
 * ResponseHandler.GetAdditionalId serializes to JSON under lowercase keys. Null strings are left
 * out of that JSON.
 */
using System;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication.Objects
{
    public class SybenoTurkeyRecoveryData
    {
        [JsonProperty("bankid", NullValueHandling = NullValueHandling.Ignore)]
        public String BankId { get; set; }

        [JsonProperty("refundid", NullValueHandling = NullValueHandling.Ignore)]
        public String RefundId { get; set; }

        [JsonProperty("receiptid", NullValueHandling = NullValueHandling.Ignore)]
        public String ReceiptId { get; set; }

        [JsonProperty("installmentcount", NullValueHandling = NullValueHandling.Ignore)]
        public Int32 InstallmentCount { get; set; }

        /// <summary>
        /// Strings start as "" rather than null, so they are written to the JSON unless later set
        /// to null.
        /// </summary>
        public SybenoTurkeyRecoveryData()
        {
            BankId = "";
            RefundId = "";
            ReceiptId = "";
            InstallmentCount = 0;
        }
    }
}
