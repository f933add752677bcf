using System.Threading.Tasks;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Report
{
    /// <summary>
    /// X and Z reports from the terminal, with progress reported while they run.
    /// </summary>
    internal interface IReportService : IMidDay, IEndOfDay
    {
        event EFTProgressUpdate ProgressUpdate;
    }
}
