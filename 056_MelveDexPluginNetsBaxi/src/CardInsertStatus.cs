/*
 * Enumerates card presence states, with -1 marking an unknown state.
 */
namespace MelveDex.Plugin.Nets.Baxi
{
    enum CardInsertStatus
    {
        Unknown = -1,
        Removed = 0,
        Inserted = 1,
        Swiped = 2,
        Tapped = 3
    }
}
