/*
 * Exposes Commands.Session.FINISH_TRANSACTION as FinishTransaction, forwarding only the session id
 * and training flag.
 */
using MX.Models;

namespace MX
{
    public class FinishTransaction : Commands.Session.FINISH_TRANSACTION
    {
        public FinishTransaction(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
