/*
 * Protocol string codes; GetAuthStatus matches SUCCESS, DECLINED and INTERNALERR against the
 * digits of the result field.
 */
namespace MelveDex.Plugin.VivaCY
{
    static class Constants
    {
        public const string VATAMOUNT = "0:0:0";
        public const string BATCHAMOUNT = "0";
        public const string BATCHTRANSID = "0";
        public const string PROTOCOLVERSION = "02";
        public const string EFTPRINT = "01";
        public const string POSPRINT = "02";
        public const string POSPRINTACK = "03";
        public const string SUCCESS = "00";
        public const string DECLINED = "33";
        /// <summary>
        /// Mapped to Declined, the same as DECLINED.
        /// </summary>
        public const string INTERNALERR = "66";
    }
}
