namespace MelveDex.Plugin.Velletix.Standard
{
    /// <summary>
    /// Definition of the various types of authorizations.
    /// </summary>
    internal enum AuthType
    {
        /// <summary>
        /// The explicit values are kept stable so that existing numbers keep their meaning if
        /// members are reordered.
        /// </summary>
        Purchase = 0,
        Refund = 1,
    }

    /// <summary>
    /// Definition of the way the card is passed to the reader.
    /// </summary>
    internal enum CardholderEngagementMethod
    {
        /// <summary>
        /// Numbering starts at 1, so a default(int) of 0 is not a valid engagement method.
        /// </summary>
        CardholderPresent = 1,
        MailOrder = 2,
        TelephoneOrder = 3,
    }

    /// <summary>
    /// Definition of the core status.
    /// </summary>
    internal enum CoreStatus
    {
        /// <summary>
        /// Only two core status values are defined; any other number falls outside this enum.
        /// </summary>
        LoggedOff = 10,
        Available = 12,
    }

    /// <summary>
    /// Definition of the reason codes.
    /// </summary>
    internal enum ReasonCode
    {
        /// <summary>
        /// Unknown is -1 so that it cannot clash with any defined code, all of which are positive.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// The values leave gaps, so a new member must not be given a number by counting.
        /// </summary>
        PresentCard = 2,
        CardWaitingComplete = 3,
        CardPresented = 4,
        RemoveCard = 7,
        PaymentRequired = 8,
        Cancel = 9,
        CardRemoved = 10,
        GratuityDecision = 12,
        GratuityDecisionMade = 13,
        GratuityAmount = 14,
        RequestingAuthorization = 21,
        SignatureVerification = 23,
        SignatureDecisionProvided = 24,
        AVSandCSCResult = 25,
        Declined = 29,
        VoiceReferral = 30,
        PaymentDeclined = 32,
        ProcessingPayment = 36,
        Completed = 37,
        GettingReceipt = 39,
        TransactionReceipt = 40,
        StartedPayment = 45,
        VoiceReferralInvalid = 46,
        CardIdentified = 47,
        EnterPin = 48,
        PinEntryComplete = 49,
        DataBaseNotAvailable = 54,
        NetworkError = 55,
        ServiceError = 57,
        StartingContactless = 62,
        FailedToStartPayment = 65,
        PaymentNeedsToBeConfirmed = 66,
        Processing = 72,
    }

    /// <summary>
    /// Definition of the transaction manager statuses..
    /// </summary>
    internal enum TransactionManagerStatus
    {
        /// <summary>
        /// Unknown (-1) and NotSet (0) are kept apart, so a status that was never set is distinct
        /// from an unrecognised one.
        /// </summary>
        Unknown = -1,
        NotSet = 0,
        Processing = 1,
        Cancelling = 2,
        ProcessingComplete = 3,
        WaitingOnCardAcceptor = 4,
        /// <summary>
        /// The spelling of this member is used as it stands, because renaming it would break any
        /// code that refers to it by name.
        /// </summary>
        WatitingForCardholder = 5,
        ActionFromIntegrator = 6,
        Unavailable = 7,
    }
}
