namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Marker for an EFT that accepts TenderType.Installments.
    /// </summary>
    public interface IInstallments
    {
    }
}
