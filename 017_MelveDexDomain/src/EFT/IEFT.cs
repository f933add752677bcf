namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// What IEAManagement.GetEFT() returns: the capability flags. Every operation lives in an
    /// optional interface (IPED, IPreAuth, IReport, ICancel, ISession, IGiftCard, IECOM ...) that
    /// callers test for with `is`.
    /// </summary>
    public interface IEFT : IPayFeatureFlag
    {
    }
}
