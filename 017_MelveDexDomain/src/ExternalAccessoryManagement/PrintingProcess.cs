/*
 * Printing steps, from setting a new font to finishing or failing, with values 0 to 7.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public enum PrintingProcess
    {
        NewFontSet,
        SendTextToPrinter,
        SendBitmapToPrinter,
        SendReceiptToPrinter,
        CheckBitmapData,
        StartPrintingProcess,
        ErrorWhenPrinting,
        FinishedPrinting
    }
}
