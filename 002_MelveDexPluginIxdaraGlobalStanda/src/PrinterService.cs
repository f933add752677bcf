/*
 * Prints receipts through the DAL held by the EAManagement passed in. It can either reprint the
 * last transaction's first payment as a copy, or print a line buffer supplied by the caller as an
 * external receipt. Both paths call HandleStateAsync before printing, and both log through the
 * plugin logger they share with that EAManagement.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.Global.Standard
{
    using Domain;
    using Domain.EFT;
    using Domain.ExternalAccessoryManagement;

    internal class PrinterService : IPrinterService, IReprintLast, IReprint, IReceiptPrinting
    {
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;

        public event PrintingStatus PrintingEvent;

        public PrinterService(EAManagement eam)
        {
            _eam = eam;

            _pluginLogger = eam.PluginLogger;
        }

        public async Task PrintAsync()
        {

            _pluginLogger.Log(LoggingLevel.INFO, "Reprint()");

            try
            {
                await _eam.DAL.HandleStateAsync();
                var lastTransaction = await _eam.DAL.StartGetLastTransactionAsync();

                // The reprint needs at least one payment, because only the first payment is passed
                // to StartReprintAsync.
                if (lastTransaction.Payments.Count < 1)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Could not get last transaction");

                    throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Unable to get last transaction");
                }

                await _eam.DAL.StartReprintAsync(lastTransaction.Payments[0], FenleZo.ReceiptType.Copy);
            }
            catch (EngineException)
            {
                // Engine exceptions propagate unchanged. Any other failure is logged and wrapped
                // in an Unknown EFTException that keeps the original as its inner exception.
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + ex.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get or print out the last receipt", ex);
            }
        }

        public async Task<bool> PrintAsync(List<ReceiptLine> printBuffer)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PrintReceipt()");
            try
            {
                // The work runs as a thread-pool task, and StartPrint itself is called
                // synchronously inside it. The result is true on success, and any failure is
                // logged and rethrown as is, so false is never returned.
                return await Task.Run(async () =>
                {
                    await _eam.DAL.HandleStateAsync();

                    _eam.DAL.StartPrint(printBuffer, FenleZo.ReceiptType.External);

                    return true;
                });
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "PrintReceipt failed, e: " + e);
                throw;
            }
        }
    }
}
