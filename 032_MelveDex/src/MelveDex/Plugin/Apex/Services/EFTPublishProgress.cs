/*
 * Defines a callback type that receives progress updates as a single text message.
 */
namespace MelveDex.Plugin.Apex.Services
{
    public delegate void EFTPublishProgress(string message);
}
