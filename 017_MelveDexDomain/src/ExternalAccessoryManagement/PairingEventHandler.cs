/*
 * Callback type for IPairOnTerminal.PairingCodeCreated, passing one message string.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public delegate void PairingEventHandler(string message);
}
