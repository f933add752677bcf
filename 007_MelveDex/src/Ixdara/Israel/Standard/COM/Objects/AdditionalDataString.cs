/*
 * Static string keys BATCH_ID and AUTH_CODE, exposed under two named fields.
 */
namespace Ixdara.Israel.Standard.COM.Objects
{
    internal class AdditionalDataString
    {
        internal static string BatchId = "BATCH_ID";
        internal static string VoiceAuthCode = "AUTH_CODE";
    }
}
