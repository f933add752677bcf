namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Marker for an EFT that accepts TenderType.QR.
    /// </summary>
    public interface IQR
    {
    }
}
