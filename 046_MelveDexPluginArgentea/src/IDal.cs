/*
 * Sends a built ArgenteaRequest under a method name and returns the raw reply string; EFTService
 * picks one of the four calls for each operation.
 */
using System.Threading.Tasks;

namespace MelveDex.Plugin.Argentea
{
    internal interface IDal
    {
        Task<string> ExecuteBaseCallAsync(ArgenteaRequest request, string method);
        Task<string> ExecuteReportCallAsync(ArgenteaRequest request, string method);
        Task<string> ExecuteEODCallAsync(ArgenteaRequest request, string method);
        Task<string> ExecuteGetLastCallAsync(ArgenteaRequest request, string method);
    }
}
