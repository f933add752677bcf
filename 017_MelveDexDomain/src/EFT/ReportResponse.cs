/*
 * Wraps the Receipt of a report. ToString calls Receipt.ToString directly, so Receipt must not be
 * set to null before it is logged.
 */
namespace MelveDex.Domain.EFT
{
    public class ReportResponse
    {
        public Receipt Receipt { get; set; }

        public ReportResponse()
        {
            Receipt = new Receipt();
        }
        public override string ToString()
        {
            return $"[ReportResponse: {nameof(Receipt)}={Receipt.ToString()}]";
        }
    }
}
