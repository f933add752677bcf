/*
 * Returns a payment response's promo only when its status code is 1 and a promo is set, otherwise
 * null.
 */
using TelreVia.Models;

namespace GarvoTo.Modules
{
    public static class PromoCode
    {
        public static PromoModel GetAvailablePromoCode(PaymentResponseVm paymentResponseVm)
        {
            if (paymentResponseVm?.header.status.statusCode == 1 && paymentResponseVm?.body.promo != null)
            {
                return paymentResponseVm.body.promo;
            }
            return null;
        }
    }
}
