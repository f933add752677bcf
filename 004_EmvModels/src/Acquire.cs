/*
 * Acquirer codes. Members without an explicit value count up from the one before, so they take 1,
 * 2, then 6 and 7, and 3 and 4 have no member.
 */
namespace EmvModels
{
    public enum Acquire
    {
        UNKNOW = 0,
        ISRACARD,
        CAL,
        TRANZILA = 5,
        LEOMICARD,
        CARDCOM
    }
}
