using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use this service to performa an end-of-day report.
    /// </summary>
    public interface IEndOfDay
    {
        /// <summary>
        /// Performa an end-of-day report.
        /// This method may be called only once per day.
        /// </summary>
        /// <param name="reportRequest">The request</param>
        Task<ReportResponse> ZReportAsync(ReportRequest reportRequest);
    }
}
