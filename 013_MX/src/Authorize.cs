/*
 * Exposes Commands.Payment.AUTHORIZE as Authorize, handing the transactionDetails object and
 * optional session settings unchanged to the base.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class Authorize : Commands.Payment.AUTHORIZE
    {
        public Authorize(transactionDetails TransactionDetail, int SessionId = 0, bool IsTrainingMode = false) : base(TransactionDetail, SessionId, IsTrainingMode)
        {
        }
    }
}
