using System;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Transaction Result Code
    /// </summary>
    [Serializable]
    public enum ResultCode
    {
        /// <summary>
        /// Transaction approved, successful
        /// </summary>
        Success,
        /// <summary>
        /// Transaction not approved, denied or failed
        /// </summary>
        Error,
        /// <summary>
        /// Direct the cashier to perform host  voice authorization prior to completing the transaction
        /// </summary>
        FurtherInformationNeeded,
        /// <summary>
        /// Direct the cashier to get the customer to provide their signature, then verify the signature with the signature provided on the card
        /// </summary>
        SignatureVerificationNeeded,
        /// <summary>
        /// Direct the cashier to get authorization from the customer to complete the transaction using a cash-back amount in excess of the maximum allowed
        /// </summary>
        VoiceAuthenticationNeeded,
        /// <summary>
        /// Direct the cashier to verify the cash back amount on the terminal display
        /// </summary>
        CashBackConfirmationNeeded,
        /// <summary>
        /// Verification of card data is needed
        /// </summary>
        VerifyCardData
    }
}
