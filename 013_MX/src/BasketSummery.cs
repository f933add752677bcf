/*
 * Exposes Commands.Session.BASKET_SUMMERY as BasketSummery. The constructor forwards the item
 * count, amounts, currency and session settings unchanged to the base constructor.
 */
using MX.Commands;
using MX.Models.CommandsStruct;


namespace MX
{
    public class BasketSummery : Commands.Session.BASKET_SUMMERY
    {
        public BasketSummery(int ItemsCount, decimal SubTotalAmount, decimal TotalDiscountAmount, decimal TotalPaidAmount, string Currency, int SessionId = 0, bool IsTrainingMode = false) :
            base(ItemsCount, SubTotalAmount, TotalDiscountAmount, TotalPaidAmount, Currency, SessionId, IsTrainingMode)
        {

        }
    }
}
