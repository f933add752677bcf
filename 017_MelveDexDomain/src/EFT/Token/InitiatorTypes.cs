namespace MelveDex.Domain.EFT.Token
{
    /// <summary>
    /// Unknown is zero, so an unset initiator reads as Unknown.
    /// </summary>
    [System.Serializable]
    public enum Initiator
    {
        /// <summary>
        /// Token type is unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Initiator is Cardholder
        /// </summary>
        Cardholder,
        /// <summary>
        /// Initiator is Merchant
        /// </summary>
        Merchant
    }

    /// <summary>
    /// Unknown is zero and ReAuthorization is pinned to four, so the following members take five
    /// through eight; values one to three are unused.
    /// </summary>
    [System.Serializable]
    public enum TokenType
    {
        /// <summary>
        /// Token type is unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Token is used for reauthorization token usage
        /// </summary>
        ReAuthorization = 4,
        /// <summary>
        /// Token is used for delayed charges token usage
        /// </summary>
        DelayedCharges,
        /// <summary>
        /// Token is used for no show token usage
        /// </summary>
        NoShow,
        /// <summary>
        /// Token is used for resubmission token usage
        /// </summary>
        Resubmission,
        /// <summary>
        /// Token is used for incremental token usage
        /// </summary>
        Incremental
    }
}
