namespace MelveDex.Domain.ECOM
{
    /// <summary>
    /// Transcation status for ECom
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Transcation status unknown or undefined.
        /// </summary>
        Unknown,
        /// <summary>
        /// Transcation has been completed successfully by the client.
        /// </summary>
        Success,
        /// <summary>
        /// Transcation has been cancelled by the client.
        /// </summary>
        Cancelled,
        /// <summary>
        /// Transcation has encountered an error.
        /// </summary>
        Error,
        /// <summary>
        /// Transcation details are pending.
        /// </summary>
        Verification
    }
}
