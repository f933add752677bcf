using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.UK.Standard
{
    /// <summary>
    /// Only the receipt-type overload returns receipt data. The parameterless PrintAsync just asks
    /// the terminal to reprint and returns nothing.
    /// </summary>
    internal class PrinterService : IReprintLast, IReprint, IPrinterService, IReprintReceiptType
    {
        /// <summary>
        /// The add and remove accessors are empty, so subscribers are discarded and this event
        /// never fires.
        /// </summary>
        public event PrintingStatus PrintingEvent { add { } remove { } }

        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;

        public PrinterService(EAManagement eam, PluginLogger pluginLogger)
        {
            this.eam = eam;
            this._pluginLogger = pluginLogger;
        }

        public async Task PrintAsync()
        {
            await eam.Connect();

            // Sends a continue-transaction command with the Reprint action, reusing the current
            // session. It does not close the connection afterwards.
            await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(Communication.Constants.ActionIds.Reprint));
        }

        /// <summary>
        /// Requests the receipt of the given type from the terminal.
        /// </summary>
        /// <returns>The receipt of the chosen type (customer/merchant)</returns>
        public async Task<object> PrintAsync(ReceiptType receiptType)
        {
            try
            {
                await eam.Connect();
                await eam.Ping();

                object receipt = null;
                Communication.Constants.StatusCodes code = Communication.Constants.StatusCodes.Unknown;
                Communication.Constants.StatusCodes stop = Communication.Constants.StatusCodes.Unknown;

                // The loop stops on the opposite receipt's status code. This assumes the terminal
                // sends the requested receipt first and then the other one. The X and Z reports
                // stop on the report's own status code. Any other receipt type leaves stop as Unknown.
                switch (receiptType)
                {
                    case ReceiptType.Customer:
                        stop = Communication.Constants.StatusCodes.MerchantReceipt;
                        break;

                    case ReceiptType.Merchant:
                        stop = Communication.Constants.StatusCodes.CustomerReceipt;
                        break;

                    case ReceiptType.XReport:
                    case ReceiptType.ZReport:
                        stop = Communication.Constants.StatusCodes.ReportReceipt;
                        break;
                }

                // Closes and reopens both sockets after the ping, so the receipt request starts on
                // fresh connections.
                await eam.Close();
                await eam.Connect();
                await eam.dal.Send(RequestHandler.CreateGetReceiptRequest(receiptType));

                while (code != stop)
                {
                    string response = await eam.dal.GetStatus();
                    code = ResponseHandler.ParseStatusCode(response, out _);

                    if (code != stop && (code == Communication.Constants.StatusCodes.MerchantReceipt || code == Communication.Constants.StatusCodes.CustomerReceipt))
                    {
                        // The receipt carrying the stop code is not parsed, so the requested
                        // receipt is what gets returned.
                        receipt = ResponseHandler.ProcessReceipt(receiptType, response, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), out _, _pluginLogger);
                    }

                    if (code == Communication.Constants.StatusCodes.ReportReceipt)
                    {
                        receipt = ResponseHandler.ProcessReportResponse(receiptType, response, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), _pluginLogger).Receipt;
                    }

                    // When the setting says only one receipt prints at a time, a Ready status ends
                    // the loop even if the stop code never arrived.
                    if (code == Communication.Constants.StatusCodes.Ready && eam.settingsService.GetValueBool(SettingType.PrinterOnTerminal))
                    {
                        break;
                    }
                }

                //At the end of receipt is a ready response that should be handled
                await eam.dal.Receive();
                // If no receipt status was seen before the loop ended, this returns null.
                return (Receipt)receipt;
            }
            catch (EngineException ex)
            {
                if (ResponseHandler.IsInactive(ex))
                {
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);
                }
                // An inactive terminal is reported before rethrowing. The EngineException then
                // passes through unwrapped rather than as an EFTException.
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "PrintAsync Error: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not get or print out the last receipt", ex);
            }
            finally
            {
                // Runs on both success and failure, so both sockets are always closed when this
                // method finishes.
                await eam.Close();
            }
        }
    }
}
