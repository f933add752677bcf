using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use IReport to perform end of day and mid day reports.
    /// </summary>
    public interface IReport
    {
        /// <summary>
        /// This is the method to be used to perform midday reports.
        /// </summary>
        Task<ReportResponse> XReportAsync();

        /// <summary>
        /// This is the method to be used to perform end of day reports.
        /// </summary>
        Task<ReportResponse> ZReportAsync();
    }
}
