/*
 * Reprints the last receipt on the terminal. It uses the same connect, ping, send, receive and
 * close sequence as the transactions in EFT, with the same exception wrapping.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.EFTPosNZ
{
    internal class PrinterService : IPrinterService, IReprintLast, IReprint
    {
        private readonly EAManagement eam;

        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Adding or removing a handler does nothing, so subscribers are never notified of printing
        /// status.
        /// </summary>
        public event PrintingStatus PrintingEvent
        {
            add
            {
                // Not Supported
            }
            remove
            {
                // Not Supported
            }
        }

        public PrinterService(EAManagement eam)
        {
            this.eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Connects, builds a reprint request from settings and pings before sending. The reply is
        /// parsed as a report response and then discarded, so a parse failure still reaches the
        /// caller as an exception.
        /// </summary>
        public async Task PrintAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Reprint()");

            try
            {
                await eam.DAL.ConnectAsync();

                string request = RequestHandler.CreateReprintRequest(eam.GetSettingsService());

                await PingAsync();

                await eam.DAL.SendAsync(request);
                // Passes no progress handler, so the terminal's intermediate messages are not
                // forwarded anywhere.
                ReportResponse response = ResponseHandler.ProcessReportResponse(await eam.DAL.ReceiveValidMessageAsync(null), _pluginLogger);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Reprint: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get or print out the last receipt", ex);
            }
            finally
            {
                // The connection is closed whether the reprint succeeds or fails.
                await eam.DAL.CloseAsync();
            }
        }

        /// <summary>
        /// Same logic as EFT's own PingAsync: a false poll reply throws DeviceIsBusy before the
        /// reprint request is sent.
        /// </summary>
        private async Task PingAsync()
        {
            string request = RequestHandler.CreatePingRequest(eam.GetSettingsService());

            await eam.DAL.SendAsync(request);

            if (!await eam.DAL.ReceivePollAsync())
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "Terminal is busy");
                throw new EAException(EAException.EAErrorCode.DeviceIsBusy, "Terminal is busy");
            }
        }
    }
}
