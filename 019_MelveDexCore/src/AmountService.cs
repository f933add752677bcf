/*
 * Turns amount strings from requests into decimals and checks amounts against request rules.
 * Rejected input is logged and raised as an EFTArgumentException. The two ParseStringToDecimal
 * variants first rewrite the separators with a private normalizer and throw on text that still
 * cannot be parsed. ParseAmount instead tries en-US, falls back to the device culture, and never
 * throws. All three parsers return 0 for null or empty input, so a caller that must reject a
 * missing amount pairs them with ValidateIsMissing. The Validate methods are separate checks, and
 * each throws naming the given ParamName.
 */
using System;
using System.Globalization;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System.Linq;

namespace MelveDex.Core
{
    public sealed class AmountService
    {
        /// <summary>
        /// Fixed en-US culture, so ParseAmount reads "." as the decimal point and "," as the group
        /// separator whatever the device culture is.
        /// </summary>
        private static readonly CultureInfo cultureInfoUS = new CultureInfo("en-US");

        /// <summary>
        /// Shared by every static method here; a Logger drops messages while it has no log service.
        /// </summary>
        private static readonly Logger logger = new Logger();

        /// <summary>
        /// Example: "1.234,56" is normalized to "1234.56" and returns 1234.56. Text that still
        /// fails after normalizing, including whitespace-only input, throws with
        /// ParamName.TotalAmount.
        /// </summary>
        public static decimal ParseStringToDecimalInvariantCulture(string amountString)
        {
            if (string.IsNullOrEmpty(amountString))
            {
                logger.Log(LoggingLevel.FATAL, $"Error when parsing to decimal: Amount string null or empty");

                // Null or empty input is logged but is not an error here, so the caller gets 0.
                return 0.0m;
            }

            // NumberStyles.Float allows a sign, surrounding white space, a decimal point and an
            // exponent, but no group separators; the normalizer has already removed those.
            if (decimal.TryParse(NormalizeAmountStringInvariantCulture(amountString), NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                return result;
            }

            logger.Log(LoggingLevel.FATAL, $"Error when parsing '{amountString}' to decimal: Amount string is incorrectly formatted");

            throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, $"Error when parsing '{amountString}' to decimal: Amount string is incorrectly formatted");
        }

        public static decimal ParseStringToDecimal(string amountString)
        {
            if (string.IsNullOrEmpty(amountString))
            {
                logger.Log(LoggingLevel.FATAL, $"Error when parsing to decimal: Amount string null or empty");

                return 0.0m;
            }

            // Parsed with the device culture, so whether "," or "." is the decimal point depends
            // on where this runs. Only strings holding both separators are rewritten first.
            if (decimal.TryParse(NormalizeAmountStringCurrentCulture(amountString), NumberStyles.Float, CultureInfo.CurrentCulture, out var result))
            {
                return result;
            }

            logger.Log(LoggingLevel.FATAL, $"Error when parsing '{amountString}' to decimal: Amount string is incorrectly formatted");

            throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, $"Error when parsing '{amountString}' to decimal: Amount string is incorrectly formatted");
        }

        /// <summary>
        /// Lenient parse: failures are logged and return 0 instead of throwing, so a 0 result can
        /// mean empty input, unparseable input or a real zero.
        /// </summary>
        public static decimal ParseAmount(string amountAsString)
        {
            var parsedAmount = 0m;

            if (string.IsNullOrEmpty(amountAsString))
            {
                logger.Log(LoggingLevel.FATAL, $"Error when parsing to decimal: Amount string null or empty");
            }
            else
            {
                // Tries en-US first, so "1,234.56" parses as 1234.56 on any device. Group separators are
                // allowed only beside a ".", so a device-culture "1250,00" is left to the fallback.
                var styles = amountAsString.Contains(".") ? NumberStyles.Float | NumberStyles.AllowThousands : NumberStyles.Float;
                if (decimal.TryParse(amountAsString, styles, cultureInfoUS, out var parsedResult))
                {
                    parsedAmount = parsedResult;
                }
                else
                {
                    // Log details of culture before trying to use CultureInfo.CurrentCulture
                    logger.Log(LoggingLevel.DEBUG, $"Parsing: AmountString='{amountAsString}', culture='{(object) cultureInfoUS}', currentCulture='{(object) CultureInfo.CurrentCulture}'");

                    try
                    {
                        // The single-argument Parse uses the current culture with
                        // NumberStyles.Number. Any exception it raises is caught below and leaves
                        // parsedAmount at 0.
                        parsedAmount = decimal.Parse(amountAsString);
                    }
                    catch (Exception exception)
                    {
                        logger.Log(LoggingLevel.FATAL, $"Error when parsing to decimal: message={exception.Message}");
                    }
                }
            }
            return parsedAmount;
        }

        /// <summary>
        /// Zero is checked before negative, so both cases are reported as DataMissing with
        /// different messages; any positive amount passes.
        /// </summary>
        public static void ValidateIsMissing(ParamName paramName, decimal amount)
        {
            if (amount == 0.0m)
            {
                logger.Log(LoggingLevel.FATAL, $"{paramName} cannot be zero");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, paramName, $"{paramName} cannot be zero");
            }
            if (amount < 0.0m)
            {
                logger.Log(LoggingLevel.FATAL, $"{paramName} cannot be lower than zero");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, paramName, $"{paramName} cannot be lower than zero");
            }
        }

        public static void ValidateAmountExceedingUIntValue(ParamName paramName, decimal amount)
        {
            // The bound is inclusive: 42949672.00 is rejected and 42949671.99 passes.
            if (amount >= 42949672.0m)
            {
                logger.Log(LoggingLevel.FATAL, $"Amount can't be larger than {42949672U}");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, paramName, $"Amount can\'t be larger than {42949672U}");
            }
        }

        public static void ValidateAmountNotNegative(ParamName paramName, decimal amount)
        {
            // Zero passes; only strictly negative amounts throw.
            if (amount < 0.0m)
            {
                logger.Log(LoggingLevel.FATAL, $"{paramName} is the negative number {amount}");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, paramName, $"{paramName} is a negative number ");
            }
        }

        /// <summary>
        /// Rejects a field the plugin does not take. Any positive amount throws NotSupported, while
        /// zero or a negative value is treated as absent.
        /// </summary>
        public static void ValidateAmountNotIncluded(ParamName paramName, decimal amount)
        {
            if (amount > 0.0m)
            {
                logger.Log(LoggingLevel.FATAL, $"{paramName} sent in, remove from request");
                throw new EFTArgumentException(EFTException.EFTErrorCode.NotSupported, paramName, $"{paramName} is not supported in plugin ");
            }
        }

        /// <summary>
        /// Used by ParseStringToDecimal. When both separators occur, the one that does not appear
        /// last is removed everywhere: "1.234,56" becomes "1234,56" and "1,234.56" becomes
        /// "1234.56". With only one kind of separator or none, the string is returned unchanged for
        /// the culture to interpret.
        /// </summary>
        private static string NormalizeAmountStringCurrentCulture(string amountString)
        {
            if (amountString.Contains(",") && amountString.Contains("."))
            {
                var decimalSeparator = amountString.LastIndexOf(',') > amountString.LastIndexOf('.') ? '.' : ',';
                return amountString.Replace(decimalSeparator.ToString(), "");
            }

            return amountString;
        }

        /// <summary>
        /// Rewrites the string into invariant form with "." as the only decimal point. Blank input
        /// returns null, which makes the caller's TryParse fail.
        /// </summary>
        private static string NormalizeAmountStringInvariantCulture(string amountString)
        {
            if (string.IsNullOrWhiteSpace(amountString))
            {
                return null;
            }

            amountString = amountString.Trim();

            var hasCommas = amountString.Contains(',');
            var hasDots = amountString.Contains('.');

            // Exactly one kind of separator is present.
            if (hasCommas ^ hasDots)
            {
                var separator = hasCommas ? ',' : '.';
                var segments = amountString.Split(separator);

                // If every group after the first is exactly three digits, the separator is taken
                // as grouping: "1,234" and "1.234" both become "1234", and "1,234,567" becomes
                // "1234567".
                if (segments.Length > 1 && segments.Skip(1).All(p => p.Length == 3 && p.All(char.IsDigit)))
                {
                    return string.Concat(segments);
                }

                if (separator == ',')
                {
                    // Otherwise a lone comma is a decimal comma, so "12,50" becomes "12.50".
                    return amountString.Replace(',','.');
                }

                return amountString;
            }

            if (hasCommas && hasDots)
            {
                var commaIndex = amountString.LastIndexOf(',');
                var dotIndex = amountString.LastIndexOf('.');

                // The separator appearing last is the decimal point. Here "1.234,56" loses its
                // dots and its comma turns into a dot, giving "1234.56".
                if (commaIndex > dotIndex)
                {
                    return amountString.Replace(".","").Replace(',','.');
                }

                // The dot appears last, so commas are grouping and "1,234.56" becomes "1234.56".
                return amountString.Replace(",", "");
            }

            return amountString;
        }
    }
}
