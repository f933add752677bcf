/*
 * Binds a receipt call's JSON: a success flag, error fields, and a data object whose response list
 * carries receipt text entries, of which ReceiptParsingService reads only the first entry's
 * receiptString.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveDex.Plugin.RazorPay.Models.Responses
{
    public class RazorReceiptResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("data")]
        public ReceiptData Data { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("realCode")]
        public string RealCode { get; set; }
    }
    public class ReceiptData
    {
        /// <summary>
        /// The C# name Responses differs from the key "response"; only the attribute decides
        /// binding.
        /// </summary>
        [JsonProperty("response")]
        public List<ReceiptResponse> Responses { get; set; }
    }

    public class ReceiptResponse
    {
        [JsonProperty("receiptString")]
        public string ReceiptString { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("status")]
        public bool Status { get; set; }
    }
}
