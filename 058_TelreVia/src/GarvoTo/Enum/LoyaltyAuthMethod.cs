/*
 * Enumerates loyalty authentication methods; underlying values run in declaration order, Card as 0
 * through None as 4.
 */
namespace GarvoTo.Enum
{
    public enum LoyaltyAuthMethod
    {
        Card,
        OTP,
        OTUQR,
        otp,
        None
    }
}
