/*
 * Barcode formats for printing; QRCode, value 0, is the only one.
 */
using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    [Serializable]
    public enum BarcodePrintType
    {
        QRCode
    }
}
