namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Marker for an EFT that returns additional data (Tags) with its responses.
    /// </summary>
    public interface IAdditionalData
    {
    }
}
