/*
 * Exposes Commands.General.CANCEL as Cancel, forwarding only the session id and training flag.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class Cancel : Commands.General.CANCEL
    {
        public Cancel(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
