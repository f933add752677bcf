namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module - methods for mobile support
    /// </summary>
    public interface IMobile
    {
        /// <summary>
        /// Despite the Async suffix, both methods return void, so callers cannot await them.
        /// </summary>
        void EnteringBackgroundAsync();

        void EnteringForegroundAsync();
    }
}
