/*
 * Enumerates five cardholder verification methods, from none to customer device.
 */
namespace MelveDex.Plugin.SytaRen.GALVIVO.Responses
{
    internal enum CvmTypeList
    {
        NO,
        SIGNATURE,
        PIN_ONLINE,
        PIN_OFFLINE,
        CUSTOMER_DEVICE
    }
}
