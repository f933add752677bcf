/*
 * Two-character OCBC settlement outcomes: success, all batches empty, or error.
 */
namespace MelveDex.Plugin.NETSingapore.OCBC
{
    static class SettlementResponseCode
    {
        internal const string Success = "00";
        internal const string AllBatchesEmpty = "NU";
        internal const string Error = "ER";
    }
}
