/*
 * Ways of reaching a terminal; Unknown is last, so a default ConnectionType is Local.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public enum ConnectionType
    {
        Local,
        Cloud,
        TCP,
        USB,
        Bluetooth,
        Unknown
    }
}
