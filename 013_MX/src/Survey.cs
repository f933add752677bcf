/*
 * Exposes MX.Commands.Device.SURVEY as Survey, forwarding the timeout and session settings
 * unchanged.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class Survey : MX.Commands.Device.SURVEY
    {
        public Survey(int Timeout, int SessionId = 0, bool IsTrainingMode = false) : base(Timeout, SessionId, IsTrainingMode)
        {
        }
    }
}
