/*
 * Settlement request carrying only the reference id and the POS id.
 */
namespace MelveDex.Plugin.MELVITO.Requests
{
    internal class MakeSettlementRequest
    {
        public string posRefId { get; set; }
        public string posId { get; set; }

        public MakeSettlementRequest()
        {

        }
    }
}
