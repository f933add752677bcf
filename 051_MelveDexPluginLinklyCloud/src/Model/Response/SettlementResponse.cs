/*
 * Deserialization target for a settlement reply. ResponseConstructor checks Response.Success: when
 * true, it turns SettlementData into a report receipt, and otherwise it logs ResponseText as the
 * error.
 */
namespace MelveDex.Plugin.Linkly.Cloud.Model.Response
{
    public class SettlementResponse
    {
        public string SessionId { get; set; }
        public string ResponseType { get; set; }
        public SettlementChildResponse Response { get; set; }
    }

    public class SettlementChildResponse
    {
        public string Merchant { get; set; }
        public string SettlementData { get; set; }
        public bool Success { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseText { get; set; }
    }
}
