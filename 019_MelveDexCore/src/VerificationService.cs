/*
 * Converts a verification value to bool, int or decimal by parsing its ToString() text. When
 * parsing fails, it throws an EFTArgumentException tagged RequestArgumentError and
 * ParamName.VerificationValue instead of returning a default.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Core
{
    public sealed class VerificationService
    {
        /// <summary>
        /// bool.TryParse ignores case, so "True", "true" and "TRUE" all give true, while "1"
        /// throws.
        /// </summary>
        public static bool ParseBoolean(object value)
        {
            if (bool.TryParse(value.ToString(), out var returnValue))
            {
                return returnValue;
            }
            else
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.VerificationValue,"Could not parse verification to boolean.");
            }
        }

        public static int ParseInt(object value)
        {
            if (int.TryParse(value.ToString(), out var returnValue))
            {
                return returnValue;
            }
            else
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.VerificationValue,"Could not parse verification to int.");
            }
        }
        
        public static decimal ParseDecimal(object value)
        {
            if (decimal.TryParse(value.ToString(), out var returnValue))
            {
                return returnValue;
            }
            else
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.VerificationValue,"Could not parse verification to decimal.");
            }
        }
    }
}
