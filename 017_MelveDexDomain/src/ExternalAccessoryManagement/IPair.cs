using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module
    /// </summary>
    public interface IPair
    {
        /// <summary>
        /// Checks if device is paired to the terminal.
        /// </summary>
        /// <returns>Boolean value</returns>
        Task<bool> IsPairedAsync();

        /// <summary>
        /// Unpair device from terminal
        /// </summary>
        Task<bool> UnpairDeviceAsync();      
    }
}
