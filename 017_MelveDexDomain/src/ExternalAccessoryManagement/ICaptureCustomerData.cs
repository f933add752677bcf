/*
 * Declares one asynchronous call that captures customer data and returns an EFT.CustomerData.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Version 2.51.0
    /// </summary>
    public interface ICaptureCustomerData
    {
        Task<EFT.CustomerData> CaptureCustomerDataAsync();
    }
}
