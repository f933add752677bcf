/*
 * Names three update outcomes by integer code: success, nothing to update, and failure.
 */
namespace Ixdara.Israel.Standard.COM.Objects
{
    internal class ShvaStatus
    {
        internal static int UpdateCompletedSuccessfully = 1;
        internal static int NoUpdatesNeeded = 2;
        internal static int UpdateFailed = 3;
    }
}
