/*
 * Exposes Commands.Device.CAPTURE_LOYALTY as CaptureLoyalty. One constructor takes only a timeout,
 * and the other adds Method and DisplayText. Both forward everything unchanged.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class CaptureLoyalty : Commands.Device.CAPTURE_LOYALTY
    {
        public CaptureLoyalty(int Timeout, int SessionId = 0, bool IsTrainingMode = false) : base(Timeout, SessionId, IsTrainingMode)
        {
        }
        public CaptureLoyalty(int Timeout, string Method, string DisplayText, int SessionId = 0, bool IsTrainingMode = false) : base(Timeout, Method, DisplayText, SessionId, IsTrainingMode)
        {
        }
    }
}
