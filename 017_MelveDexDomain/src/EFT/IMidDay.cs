using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use this service to performa a midday report.
    /// </summary>
    public interface IMidDay
    {
        /// <summary>
        /// Performa a mid-day report.
        /// </summary>
        /// <param name="reportRequest">The request</param>
        Task<ReportResponse> XReportAsync(ReportRequest reportRequest);
    }
}
