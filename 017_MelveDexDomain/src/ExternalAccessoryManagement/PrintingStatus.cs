/*
 * Callback type for IPrinterService.PrintingEvent, passing a status string.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public delegate void PrintingStatus(string status);
}
