/*
 * Exposes Commands.Device.APPROVE_SIGNATURE as ApproveSignature, passing the transaction id,
 * session id and training flag straight to the base.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class ApproveSignature : Commands.Device.APPROVE_SIGNATURE
    {
        public ApproveSignature(string TransactionId, int SessionId = 0, bool IsTrainingMode = false) : base(TransactionId, SessionId, IsTrainingMode)
        {
        }
    }
}
