namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Session response
    /// </summary>
    [System.Serializable]
    public enum SessionResponse
    {
        /// <summary>
        /// Session started or finished successfully
        /// </summary>
        Success,
        /// <summary>
        /// Session cannot be terminated because there are active transactions
        /// </summary>
        StartingSessionUnsuccessful,
        /// <summary>
        /// Cannot terminate session because there are active transactions
        /// </summary>
        FinishSessionUnsuccessful,
        /// <summary>
        /// Cannot start a new session because another one is already started
        /// </summary>
        SessionAlreadyStarted,
        /// <summary>
        /// Cannot terminate session because there is no active sessions
        /// </summary>
        NoSessionStarted
    }
}
