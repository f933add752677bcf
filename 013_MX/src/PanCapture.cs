/*
 * Exposes Commands.Device.PAN_CAPTURE as PanCapture, forwarding the timeout, session id and
 * training flag.
 */
using MX.Models.CommandsStruct;

namespace MX
{
    public class PanCapture : Commands.Device.PAN_CAPTURE
    {
        public PanCapture(int Timeout, int SessionId = 0, bool IsTrainingMode = false) : base(Timeout, SessionId, IsTrainingMode)
        {
        }
    }
}
