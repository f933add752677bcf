namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Interface for a plugin that can perform gift card services.
    /// </summary>
    public interface IGiftCard
    {
        /// <summary>
        /// Method to call to get the gift card service for the plugin.
        /// </summary>
        IGiftCardService GetGiftCardService();
    }
}
