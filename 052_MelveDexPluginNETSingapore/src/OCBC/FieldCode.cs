/*
 * Two-letter OCBC field tags for response text, application ID and TVR.
 */
namespace MelveDex.Plugin.NETSingapore.OCBC
{
    static class FieldCode
    {
        internal const string ResponseText = "RT";
        internal const string ApplicationID = "AL";
        internal const string TVR = "TR";
    }
}
