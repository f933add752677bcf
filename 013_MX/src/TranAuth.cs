/*
 * Exposes Commands.Report.TRAN_AUTH as TranAuth, forwarding only the session id and training flag.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class TranAuth : Commands.Report.TRAN_AUTH
    {
        public TranAuth(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
