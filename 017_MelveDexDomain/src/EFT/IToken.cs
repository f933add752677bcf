namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Interface for a plugin that can perform token services.
    /// </summary>
    public interface IToken
    {
        /// <summary>
        /// Method to call to get the token service for the plugin.
        /// </summary>
        ITokenService GetTokenService();
    }
}
