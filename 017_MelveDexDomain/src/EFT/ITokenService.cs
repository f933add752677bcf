namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Marker for what IToken.GetTokenService() returns; the token calls live in the interfaces
    /// that extend it (ITokenSubscription).
    /// </summary>
    public interface ITokenService
    {
    }
}
