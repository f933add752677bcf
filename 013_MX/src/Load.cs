/*
 * Exposes Commands.Payment.LOAD as Load, forwarding the amount, BatchID and session settings
 * unchanged to the base.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class Load : Commands.Payment.LOAD
    {
        public Load(decimal amount, int BatchID, int SessionId = 0, bool IsTrainingMode = false) : base(amount, BatchID, SessionId, IsTrainingMode)
        {
        }
    }
}
