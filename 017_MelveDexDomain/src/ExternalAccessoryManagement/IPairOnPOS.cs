using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module - pairing with a code entered on the POS
    /// </summary>
    public interface IPairOnPOS : IPair
    {
        /// <summary>
        /// Here the code is supplied by the POS; in IPairOnTerminal the terminal creates it.
        /// </summary>
        Task<bool> PairDeviceAsync(string pairingCode);
    }
}
