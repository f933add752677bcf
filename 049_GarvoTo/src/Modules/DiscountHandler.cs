/*
 * Returns a payment response's discount only when the status code is 1 and a discount is set; a
 * null response compares false and yields null.
 */
using TelreVia.Models;

namespace GarvoTo.Modules
{
    public static class DiscountHandler
    {
        public static DiscountModel GetAvailableInstantDiscount(PaymentResponseVm paymentResponseVm)
        {
            if (paymentResponseVm?.header.status.statusCode == 1 && paymentResponseVm?.body.discount != null)
            {
                return paymentResponseVm.body.discount;
            }
            return null;
        }
    }
}
