/*
 * One-character settlement results: "0" for OK, "1" for failed.
 */
namespace MelveDex.Plugin.NETSingapore.OCBC
{
    static class SettlementResult
    {
        internal const string OK = "0";
        internal const string Failed = "1";
    }
}
