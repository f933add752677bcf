/*
 * Models the JSON reply to a report request, read by Newtonsoft.Json into nested types. The top
 * level carries success and error fields, and Data wraps a list of Response entries. Each entry
 * holds a TxnShiftSummary, which splits totals by payment mode and then by transaction category.
 * Any level left out of the JSON stays null, so reading down the chain needs a null check at each
 * step.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MelveDex.Plugin.RazorPay.Models.Responses
{
  internal class RazorReportResponse
  {
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("data")]
    public ResponseData Data { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("errorCode")]
    public string ErrorCode { get; set; }

    [JsonProperty("errorMessage")]
    public string ErrorMessage { get; set; }

    [JsonProperty("realCode")]
    public string RealCode { get; set; }
  }

  internal class ResponseData
  {
    [JsonProperty("response")]
    public List<Response> Response { get; set; }
  }

  internal class Response
  {
    [JsonProperty("sessionKey")]
    public string SessionKey { get; set; }

    [JsonProperty("enableRki")]
    public bool EnableRki { get; set; }

    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("username")]
    public string Username { get; set; }

    /// <summary>
    /// Declared as strings here, whereas the refund and status replies take apps as object
    /// elements.
    /// </summary>
    [JsonProperty("apps")]
    public List<string> Apps { get; set; }

    [JsonProperty("txnShiftSummary")]
    public TxnShiftSummary TxnShiftSummary { get; set; }
  }

  internal class TxnShiftSummary
  {
    [JsonProperty("date")]
    public string Date { get; set; }

    [JsonProperty("paymentModeSummaryList")]
    public List<PaymentModeSummary> PaymentModeSummaryList { get; set; }

    /// <summary>
    /// Totals here are doubles rather than decimals as in the refund and status replies. Summing
    /// them can therefore show binary rounding: for instance, 0.1 + 0.2 gives 0.30000000000000004.
    /// </summary>
    [JsonProperty("grandTotal")]
    public double GrandTotal { get; set; }

    [JsonProperty("count")]
    public int Count { get; set; }

    [JsonProperty("mid")]
    public string Mid { get; set; }

    [JsonProperty("shiftStartTime")]
    public string ShiftStartTime { get; set; }

    [JsonProperty("time")]
    public string Time { get; set; }

    [JsonProperty("shiftEndTime")]
    public string ShiftEndTime { get; set; }

    /// <summary>
    /// The only nullable flag in these types, so an absent or null shiftEnded stays null rather
    /// than false. This lets callers tell a value that was not sent from an explicit false.
    /// </summary>
    [JsonProperty("shiftEnded")]
    public bool? ShiftEnded { get; set; }

    [JsonProperty("tid")]
    public string Tid { get; set; }

    [JsonProperty("shiftNo")]
    public string ShiftNo { get; set; }
  }

  internal class PaymentModeSummary
  {
    [JsonProperty("total")]
    public double Total { get; set; }

    [JsonProperty("paymentMode")]
    public string PaymentMode { get; set; }

    [JsonProperty("transactionCategorySummaryList")]
    public List<TransactionCategorySummary> TransactionCategorySummaryList { get; set; }
  }

  internal class TransactionCategorySummary
  {
    [JsonProperty("amount")]
    public double Amount { get; set; }

    [JsonProperty("transactionCategory")]
    public string TransactionCategory { get; set; }

    [JsonProperty("count")]
    public int Count { get; set; }
  }
}
