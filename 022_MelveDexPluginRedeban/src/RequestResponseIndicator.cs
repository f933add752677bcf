/*
 * Numeric codes marking a request, a response, or a request needing no response.
 */
namespace MelveDex.Plugin.Redeban
{
    enum RequestResponseIndicator
    {
      MessageRequest = 0,
      MessageResponse = 1,
      MessageRequestNoResponseRequired = 2
    }
}
