/*
 * Response codes returned for NETS requests, where "00" means approved; the rest cover terminal,
 * card, host, connection and timeout conditions, mixing two-digit and two-letter codes.
 */
namespace MelveDex.Plugin.NETSingapore.NETS
{
    static class ResponseCode
    {
        internal const string Approved = "00";
        internal const string FeatureUnavailable = "01";
        internal const string TerminalNotActivated = "02";
        /// <summary>
        /// Two different codes, "03" and "04", both mean a contactless reader error, so any check
        /// for that condition must cover both.
        /// </summary>
        internal const string ContactlessReaderError1 = "03";
        internal const string ContactlessReaderError2 = "04";
        internal const string ThirdPartyAppUnavailable = "05";
        internal const string FieldsMissing = "20";
        internal const string HostDeclined = "51";
        internal const string CardReadError = "C0";
        internal const string InvalidCard = "C1";
        internal const string ConnectionProblem = "HS";
        internal const string LogOnRequired = "LR";
        internal const string Timeout = "TO";
        internal const string TerminalError = "Z0";
        internal const string CardSchemeSelection = "Z1";
        internal const string SettlementRequired = "SF";
    }
}
