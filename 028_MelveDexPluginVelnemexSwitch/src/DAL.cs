/*
 * Declares the contract for the terminal link: connect with settings and disconnect, run a
 * request/response exchange with progress callbacks, wait for or send mid-transaction messages,
 * and take a logger.
 */
using System.Threading.Tasks;
using EFTDevice = MelveDex.Domain.EFT;
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Velnemex.Switch
{
    public delegate void EventOnMessagePort(string message);
    public interface IDAL
    {
        void OpenConnection(ISettingsService settingsService);
        void CloseConnection();
        Task<string> ProcessTransactionAsync(string request, EFTDevice.EFTProgressUpdate progressUpdate);
        Task<string> WaitForReceivedMessage();
        Task SendInTransactionMessage(string message);
        void SetLogger(Logger logger);
    }

}
