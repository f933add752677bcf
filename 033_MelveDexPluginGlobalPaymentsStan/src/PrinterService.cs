/*
 * Reprints the last receipt on the terminal. PrintAsync opens a connection through EAManagement,
 * sends the two-digit reprint request, then reads replies until one counts as final, and discards
 * that reply. Any failure along the way is logged and rethrown as an EFTException with code
 * Unknown, and the connection is closed in every case.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    internal class PrinterService : IReprintLast, IReprint, IPrinterService
    {
        private readonly DAL dal;
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;

        public event PrintingStatus PrintingEvent
        {
            add { }
            remove { }
        }

        public PrinterService(DAL dal, EAManagement eam)
        {
            this.dal = dal;
            this.eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        public async Task PrintAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Reprint()");

            try
            {
                // A failed connect only changes the reported status, so it shows up as an
                // exception from the send below, which the catch wraps.
                await eam.ConnectAsync();

                string reprintRequest = RequestHandler.CreateReprintRequest(_pluginLogger);

                await dal.SendAsync(reprintRequest);

                string resp = string.Empty;

                // Reads until a final reply arrives, skipping XON flow-control
                // messages and replies flagged as not final.
                while (!ResponseHandler.IsValidResponse(resp))
                {
                    resp = await dal.ReceiveSingleMessageAsync();
                }
            }
            catch(Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Reprint: " + e.Message);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not reprint the last receipt", e);
            }
            finally
            {
                await eam.CloseConnection();
            }
        }
    }
}
