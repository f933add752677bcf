/*
 * Entry methods 1 to 5, with 0 unset. UNKNOW alone has no Description, so attribute lookups on it
 * find none.
 */
using System.ComponentModel;

namespace EmvModels
{
    public enum DealType
    {
        UNKNOW = 0,
        [Description("Emv")]
        EMV = 1,
        [Description("Magnet")]
        MAGNET = 2,
        [Description("Crad typing")]
        CARD_TYPING = 3,
        [Description("Mobile")]
        MOBILE = 4,
        [Description("Rfu")]
        RFU = 5
    }
}
