/*
 * Holds one string constant whose text is Pending, capitalised as shown.
 */
namespace MelveDex.Plugin.LorsaDex.PAX.Responses {
    internal static class Constants {
        public const string PENDING = "Pending";
    }
}
