/*
 * Turns the terminal's verification-method code into an EFTVerificationMethod by exact string
 * match: "1" is CNP, "2" online PIN, "8" Unknown, "9" None, "10" Signature.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Worldpay.Standard.WorldpayResponse
{
    internal static class CardVerificationMethod
    {
        public static EFTVerificationMethod GetVerificationMethod(string verificationMethod)
        {
            if (verificationMethod == "1")
            {
                return EFTVerificationMethod.CNP;
            }

            if (verificationMethod == "2")
            {
                return EFTVerificationMethod.OnlinePIN;
            }

            if (verificationMethod == "8")
            {
                return EFTVerificationMethod.Unknown;
            }

            if (verificationMethod == "9")
            {
                return EFTVerificationMethod.None;
            }

            if (verificationMethod == "10")
            {
                return EFTVerificationMethod.Signature;
            }

            // Any other code, including null or empty, is treated like "9" and gives None.
            return EFTVerificationMethod.None;
        }
    }
}
