/*
 * Callback type for the BarcodeRead event, passing the scanned text and its BarcodeType.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public delegate void BarcodeEventHandler(string code, BarcodeType type);
}
