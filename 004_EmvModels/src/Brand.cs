/*
 * Card brand codes. Values 0 through 8 are contiguous, then 11 follows, and 9 and 10 have no
 * member.
 */
namespace EmvModels
{
    public enum Brand
    {
        PRIVAE_LABEL = 0,
        MASTERCARD = 1,
        VISA = 2,
        DINERS = 3,
        AMERICAN_EXPRESS = 4,
        ISRACARD = 5,
        JCB = 6,
        DISCOVER = 7,
        MAESTRO = 8,
        CAL_FOOD = 11
    }
}
