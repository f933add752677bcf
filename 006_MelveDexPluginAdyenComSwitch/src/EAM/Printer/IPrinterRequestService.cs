/*
 * Declares builders that turn either a list of receipt lines or a barcode printing request into a
 * terminal request.
 */
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Collections.Generic;

namespace MelveDex.Plugin.AdyenCom.Switch.EAM.Printer
{
    internal interface IPrinterRequestService
    {
        SaleToPOIRequest ConstructPrintRequest(List<ReceiptLine> receipt);
        SaleToPOIRequest ConstructPrintBarcodeRequest(BarcodePrintingRequest barcodeRequest);
    }
}
