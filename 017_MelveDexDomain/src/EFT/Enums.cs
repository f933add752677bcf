using System;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Used to specify the card entry method for the EFT purchase
    /// </summary>
    public enum EntryMethod
    {
        /// <summary>
        /// Use this if we want the PED to request the card
        /// </summary>
        Any,

        /// <summary>
        /// Use this if we want to request card without the PED showing anything (like a gift card)
        /// </summary>
        None,

        /// <summary>
        /// Unknown entry method - shouldn't happen
        /// </summary>
        Unknown,

        /// <summary>
        /// Magnetic stripe
        /// </summary>
        Swipe,

        /// <summary>
        /// Contactless 
        /// </summary>
        Tap,

        /// <summary>
        /// Chip
        /// </summary>
        Insert
    }

    /// <summary>
    /// Used to specify the verification method for the EFT purchase
    /// </summary>
    public enum EFTVerificationMethod
    {
        /// <summary>
        /// No verification
        /// </summary>
        None = 0,

        /// <summary>
        /// Signature on PED
        /// </summary>
        Signature = 1,

        /// <summary>
        /// Requires online PIN entry
        /// </summary>
        OnlinePIN = 2,

        /// <summary>
        /// Requires offline PIN entry (i.e. chip card)
        /// </summary>
        OfflinePIN = 3,

        /// <summary>
        /// Requires online PIN entry and signature upon failure
        /// </summary>
        OnlinePINAndSignature = 4,

        /// <summary>
        /// Requires offline PIN entry and signature upon failure
        /// </summary>
        OfflinePINAndSignature = 5,

        /// <summary>
        /// Unknown verification method - shouldn't happen
        /// </summary>
        Unknown = 6,

        /// <summary>
        /// Mobile wallet verification
        /// </summary>
        Mobile = 7,

        /// <summary>
        /// Verification requested via voice / phone
        /// </summary>
        VoiceAuthentication = 8,

        /// <summary>
        /// These three members have no documentation; they are kept at fixed numbers like the rest.
        /// </summary>
        PreAuthCompletion = 9,

        CNP = 10,

        /// <summary>
        /// Explicit numbering means new methods must take fresh values after 13 to keep stored
        /// codes valid.
        /// </summary>
        CTL = 11,

        /// <summary>
        /// Magnetic stripe
        /// </summary>
        MagneticStripe = 12,

        /// <summary>
        /// Magnetic stripe and signature upon failure
        /// </summary>
        MagneticStripeAndSignature = 13,
    }

    /// <summary>
    /// Used to specify the authorization status
    /// </summary>
    public enum AuthorizationStatus
    {
        /// <summary>
        /// Request has been approved
        /// </summary>
        Approved,

        /// <summary>
        /// Request has been declined
        /// </summary>
        Declined,

        /// <summary>
        /// Request has been cancelled
        /// </summary>
        Cancelled,

        /// <summary>
        /// User has rejected the signature
        /// </summary>
        UserRejected,

        /// <summary>
        /// PED is offline
        /// </summary>
        TerminalOffline,

        /// <summary>
        /// No explicit numbers: inserting members before these shifts their values, so append new
        /// ones.
        /// </summary>
        None,

        WaitingForInput,

        Pending

    }

    public enum GiftCardTransactionType
    {
        /// <summary>
        /// Implicit numbering starts at 0, so Activate is the default value of this enum.
        /// </summary>
        Activate,

        Deposit,

        Inquiry,

        Deactivate,

        CloseCard,

        /// <summary>
        /// Unknown sits before Init, so it is not the last value; code should not treat the highest
        /// value as unknown.
        /// </summary>
        Unknown,

        Init,
    }

    public enum GiftCardVerificationMethod
    {
        /// <summary>
        /// Keyed is 0 and therefore the default when no method is set.
        /// </summary>
        Keyed,

        Swiped,

        Unknown
    }

    public enum GiftCardResultCode
    {
        /// <summary>
        /// Approved is the default value 0, so an unset result reads as approved.
        /// </summary>
        Approved,

        Completed,

        Captured,

        Declined,

        Voided,

        Unknown
    }
}
