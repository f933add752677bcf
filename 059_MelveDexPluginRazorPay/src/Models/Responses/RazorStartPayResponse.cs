/*
 * Holds the JSON reply to a start-pay request as read by Newtonsoft.Json: a success flag, message
 * and error fields, and a P2pRequestId. Only success is a value type, so a reply without it reads
 * as false, and every other field is null when absent.
 */
using Newtonsoft.Json;
namespace MelveDex.Plugin.RazorPay.Models.Responses
{
  internal class RazorStartPayResponse
  {
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("messageCode")]
    public string MessageCode { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("errorCode")]
    public string ErrorCode { get; set; }

    [JsonProperty("errorMessage")]
    public string ErrorMessage { get; set; }

    [JsonProperty("realCode")]
    public string RealCode { get; set; }

    [JsonProperty("apiMessageTitle")]
    public string ApiMessageTitle { get; set; }

    [JsonProperty("apiMessage")]
    public string ApiMessage { get; set; }

    [JsonProperty("apiMessageText")]
    public string ApiMessageText { get; set; }

    [JsonProperty("apiWarning")]
    public string ApiWarning { get; set; }

    [JsonProperty("p2pRequestId")]
    public string P2pRequestId { get; set; }
  }
}
