/*
 * Data for a refund: reference id, refund amount and POS id.
 */
namespace MelveDex.Plugin.MELVITO.Requests
{
    internal class MakeRefundRequest
    {
        public string posRefId { get; set; }
        public int refundAmount { get; set; }
        public string posId { get; set; }

        public MakeRefundRequest()
        {

        }
    }
}
