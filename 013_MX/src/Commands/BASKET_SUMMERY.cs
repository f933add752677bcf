/*
 * Builds a basket summary request from the item count, the amounts and the currency, working out
 * the remaining balance from those amounts instead of taking it as input. Both constructors then
 * set the session ID and the training flag, and differ only in the session ID's type.
 */
using MX.Models;
using MX.Models.CommandsStruct.SessionCommands;

namespace MX.Commands
{
    public abstract partial class Session : MxCommands
    {

        /// <summary>
        /// Summary about the basket
        /// </summary>
        public class BASKET_SUMMERY : Session
        {
            public BASKET_SUMMERY(int ItemCount, decimal SubTotalAmount, decimal DiscountAmout, decimal PaidAmount, string Currency, int SessionId = 0, bool IsTrainingMode = false)
            {
                // BALANCE is subtotal minus discount minus paid, so 100, 10 and 50 give "40.00";
                // nothing is clamped, so paying 120 on 100 with no discount gives "-20.00".
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.BASKET_SUMMERY()
                {
                    ITEMS_COUNT = ItemCount.ToString(),
                    TOTAL_AMOUNT = SubTotalAmount.ToString("0.00"),
                    TOTAL_DISCOUNT = DiscountAmout.ToString("0.00"),
                    AMOUNT_PAID = PaidAmount.ToString("0.00"),
                    BALANCE = (SubTotalAmount - DiscountAmout - PaidAmount).ToString("0.00"),
                    CURRENCY = Currency
                };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            public BASKET_SUMMERY(int ItemCount, decimal SubTotalAmount, decimal DiscountAmout, decimal PaidAmount, string Currency, string SessionId, bool IsTrainingMode = false)
            {
                // Same balance derivation as the int overload; a null SessionId throws at the
                // ToString call below.
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.BASKET_SUMMERY()
                {
                    ITEMS_COUNT = ItemCount.ToString(),
                    TOTAL_AMOUNT = SubTotalAmount.ToString("0.00"),
                    TOTAL_DISCOUNT = DiscountAmout.ToString("0.00"),
                    AMOUNT_PAID = PaidAmount.ToString("0.00"),
                    BALANCE = (SubTotalAmount - DiscountAmout - PaidAmount).ToString("0.00"),
                    CURRENCY = Currency
                };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }
    }
}
