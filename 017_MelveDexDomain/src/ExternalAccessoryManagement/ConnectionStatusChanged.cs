/*
 * Callback type for IEAManagement's ConnectionStatusChanged event, passing a ConnectionStatus.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public delegate void ConnectionStatusChanged(ConnectionStatus connectionStatus);
}
