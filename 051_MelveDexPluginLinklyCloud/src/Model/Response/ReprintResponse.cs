/*
 * Deserialization target for a reprint reply: an envelope with session id and response type,
 * wrapping the merchant, receipt lines and result fields. Here Success is a string rather than a
 * bool.
 */
namespace MelveDex.Plugin.Linkly.Cloud.Model.Response
{
    public class ReprintResponse
    {
        public string SessionId { get; set; }
        public string ResponseType { get; set; }
        public ReprintChildResponse Response { get; set; }
    }

    public class ReprintChildResponse
    {
        public string Merchant { get; set; }
        public string[] ReceiptText { get; set; }
        public string Success { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseText { get; set; }
    }
}
