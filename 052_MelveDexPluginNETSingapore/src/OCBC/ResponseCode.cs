/*
 * OCBC response codes: "00" for approved, "TA" for cancelled.
 */
namespace MelveDex.Plugin.NETSingapore.OCBC
{
    static class ResponseCode
    {
        internal const string Approved = "00";
        internal const string Cancelled = "TA";
    }
}
