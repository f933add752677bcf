/*
 * Reads all terminal properties as an EAMProperties-to-string dictionary and sets one property at
 * a time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module
    /// </summary>
    public interface IProperties
    {
        Task<Dictionary<EAMProperties, string>> GetPropertiesAsync();

        Task SetPropertyAsync(EAMProperties property, string value);
    }
}
