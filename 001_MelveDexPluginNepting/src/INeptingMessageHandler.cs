/*
 * Declares the native message lifecycle: create a handle, send it, check a handle for a reply,
 * then release it.
 */
namespace MelveDex.Plugin.Nepting
{
    internal interface INeptingMessageHandler
    {
        void SendRequest(IntPtr messageToSend);
        bool CheckResponseIsReceived(nint receptionMessage);
        IntPtr CreateMessage();
        void ReleaseMessage(IntPtr address);
    }
}
