/*
 * Contract for managing a terminal: init and terminate, a connection status query and change
 * event, access to the EFT and settings services, log service injection, and the supported feature
 * list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public interface IEAManagement
    {
        event ConnectionStatusChanged ConnectionStatusChanged;

        Task InitAsync();

        Task TerminateAsync();

        Task<ConnectionStatus> GetConnectionStatusAsync();

        EFT.IEFT GetEFT();

        ISettingsService GetSettingsService();

        void SetLogService(ILogService logService);

        Task<List<InterfaceTypes>> GetPluginFeaturesAsync();
    }
}
