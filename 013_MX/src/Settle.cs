/*
 * Exposes Commands.Admin.SETTLE as Settle, forwarding the BatchId, session id and training flag.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class Settle : Commands.Admin.SETTLE
    {
        public Settle(int BatchId, int SessionId = 0, bool IsTrainingMode = false) : base(BatchId, SessionId, IsTrainingMode)
        {
        }
    }
}
