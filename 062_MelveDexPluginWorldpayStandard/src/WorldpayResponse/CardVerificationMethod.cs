using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Worldpay.Standard.WorldpayResponse
{
    internal static class CardVerificationMethod
    {
        /// <summary>
        /// Anything unlisted, including null, is treated as card present without PIN, the same as
        /// code 9.
        /// </summary>
        public static EFTVerificationMethod GetVerificationMethod(string verificationMethod)
        {
            if (verificationMethod == "1")
            {
                return EFTVerificationMethod.CredentialOnFile;
            }

            if (verificationMethod == "2")
            {
                return EFTVerificationMethod.CardPresentPin;
            }

            if (verificationMethod == "8")
            {
                return EFTVerificationMethod.Undefined;
            }

            if (verificationMethod == "9")
            {
                return EFTVerificationMethod.CardPresentNOPin;
            }

            if (verificationMethod == "10")
            {
                return EFTVerificationMethod.CardPresentSig;
            }

            return EFTVerificationMethod.CardPresentNOPin;
        }
    }
}
