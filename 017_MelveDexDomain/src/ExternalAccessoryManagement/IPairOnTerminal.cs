using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module - pairing with a code created by the terminal
    /// </summary>
    public interface IPairOnTerminal : IPair
    {
        /// <summary>
        /// Raised with the code the terminal created, so it can be shown to the user.
        /// </summary>
        event PairingEventHandler PairingCodeCreated;

        Task<bool> PairDeviceAsync();
    }
}
