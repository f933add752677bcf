/*
 * Exposes Commands.Session.BASKET_FINALIZED as BasketFinalized with two constructors: one takes
 * only the final amount, the other adds Cach_amount and TimeOut. Both forward every argument
 * unchanged.
 */
using MX.Commands;
using MX.Models.CommandsStruct;


namespace MX
{
    public class BasketFinalized : Commands.Session.BASKET_FINALIZED
    {
        public BasketFinalized(decimal final_amount, int SessionId = 0, bool IsTrainingMode = false) : base(final_amount, SessionId, IsTrainingMode)
        {

        }

        public BasketFinalized(decimal final_amount, decimal Cach_amount, int TimeOut, int SessionId = 0, bool IsTrainingMode = false)
            : base(final_amount, Cach_amount, TimeOut, SessionId, IsTrainingMode)
        {

        }
    }
}
