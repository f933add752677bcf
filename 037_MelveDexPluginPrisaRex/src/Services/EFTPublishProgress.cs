/*
 * Callback type for text progress messages, raised through IDAL.DalProgressUpdate.
 */
namespace MelveDex.Plugin.PrisaRex.Services
{
    public delegate void EFTPublishProgress(string message);
}
