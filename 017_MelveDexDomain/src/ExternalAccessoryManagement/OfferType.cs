/*
 * Coupon and loyalty offer kinds, MERCHANT_COUPON 0 through OTHER_COUPON 3.
 */
using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    [Serializable]
    public enum OfferType
    {
        MERCHANT_COUPON,
        LOYALTY_CARD,
        MANUFACTURER_COUPON,
        OTHER_COUPON
    }
}
