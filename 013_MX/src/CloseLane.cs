/*
 * Exposes Commands.Admin.CLOSE_LANE as CloseLane, forwarding only the session id and training
 * flag.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class CloseLane : Commands.Admin.CLOSE_LANE
    {
        public CloseLane(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
