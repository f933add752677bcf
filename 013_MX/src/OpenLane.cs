/*
 * Exposes Commands.Admin.OPEN_LANE as OpenLane, forwarding only the session id and training flag.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class OpenLane : Commands.Admin.OPEN_LANE
    {
        public OpenLane(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
