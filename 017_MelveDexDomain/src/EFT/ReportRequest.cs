/*
 * Asks for a report on one batch, and BatchId starts empty rather than null.
 */
namespace MelveDex.Domain.EFT
{
    public class ReportRequest
    {
        public string BatchId { get; set; }

        public ReportRequest()
        {
            BatchId = string.Empty;
        }
    }
}
