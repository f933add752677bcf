/*
 * Maps currency code strings to the CurrencyCode enum, treating anything unmatched as
 * CurrencyCode.Unknown. One shared instance is created lazily with double-checked locking.
 */
using MelveDex.Domain;

namespace MelveDex.Core
{
    public sealed class CurrencyCodeService
    {
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Marked volatile so that a thread reading it outside the lock sees the fully constructed
        /// instance.
        /// </summary>
        private static volatile CurrencyCodeService instance;

        private CurrencyCodeService()
        {
        }

        public static CurrencyCodeService Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CurrencyCodeService();
                        }
                    }
                }

                return instance;
            }
        }

        public CurrencyCode GetCurrencyCode(string codeAsString)
        {
            // Uppercasing lets lowercase input match member names. IsDefined rejects numeric
            // strings such as "999", which TryParse accepts even without a matching member.
            if (!string.IsNullOrEmpty(codeAsString) && System.Enum.TryParse(codeAsString.ToUpperInvariant(), out CurrencyCode parsedCode) &&
                System.Enum.IsDefined(typeof(CurrencyCode), parsedCode))
            {
                return parsedCode;
            }

            return CurrencyCode.Unknown;
        }

        public bool IsCurrencyTheSame(string codeLH, string codeRH)
        {
            var currencyLH = GetCurrencyCode(codeLH);
            var currencyRH = GetCurrencyCode(codeRH);

            // Two unknown or empty codes count as different, not equal.
            if (currencyLH == CurrencyCode.Unknown || currencyRH == CurrencyCode.Unknown)
            {
                return false;
            }

            return currencyLH == currencyRH;
        }
    }
}
