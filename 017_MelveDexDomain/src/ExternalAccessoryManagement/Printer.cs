/*
 * IPrinter hands out an IPrinterService that carries the PrintingEvent status callback;
 * IPrinterFontHandle extends it with reading the font family and setting an absolute path.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public interface IPrinter
    {
        IPrinterService GetPrinterService();
    }
    
    public interface IPrinterService
    {
        event PrintingStatus PrintingEvent;
    }

    public interface IPrinterFontHandle : IPrinterService
    {
        string GetFontFamily();

        void SetAbsolutePath(string absoluteFilePath);
    }
}
