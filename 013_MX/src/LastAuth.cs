/*
 * Exposes Commands.Report.LAST_AUTH as LastAuth, forwarding only the session id and training flag.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class LastAuth : Commands.Report.LAST_AUTH
    {
        public LastAuth(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
