/*
 * Exposes receipt reprinting, and printing of receipt lines, on the fiscal device through DAL.
 * Both reprint overloads run the device call on a worker task. They let EngineException pass
 * unchanged and wrap anything else in an EngineException. The receipt-line path prints totals
 * first and reports failure as false rather than by throwing. The reprint-by-ID overload reads the
 * device password from the EAManagement settings at call time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Sybeno.Turkey;
using MelveDex.Plugin.Sybeno.Turkey.Communication.Objects;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class PrinterService : IPrinterService, IReceiptPrinting, IReprint, IReprintLast, IReprintReceipt
    {
        private readonly DAL dal;
        private readonly EAManagement eam;

        /// <summary>
        /// Handlers are accepted and discarded, so subscribing has no effect and no printing status
        /// is ever raised.
        /// </summary>
        public event PrintingStatus PrintingEvent
        {
            add { }
            remove { }
        }

        public PrinterService(DAL dal, EAManagement eam)
        {
            this.dal = dal;
            this.eam = eam;
        }

        public async Task PrintAsync()
        {
            try
            {
                // Reprints the last receipt. The task is awaited, so its faults reach the catch
                // blocks below.
                await Task.Run(() => dal.Reprint());
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception, and its message is
                // appended after the prefix.
                throw new EngineException("Unexpected error: " + e.Message, e);
            }
        }

        public async Task PrintAsync(TransactionIdentification ids)
        {
            try
            {
                // AdditionalId holds recovery JSON whose ReceiptId has three dash-separated parts.
                // For example, "12-34-56" is passed on as "12", "34" and "56", in that order,
                // followed by the password.
                var data = JsonConvert.DeserializeObject<SybenoTurkeyRecoveryData>(ids.AdditionalId);
                string[] receiptIds = data.ReceiptId.Split('-');
                if (receiptIds.Length != 3)
                {
                    throw new EAException(EAException.EAErrorCode.CouldNotParseData, "AdditionalId: Incorrect format");
                }

                string password = eam.GetSettingsService().GetValueString(SettingType.Password);

                await Task.Run(() => dal.Reprint(receiptIds[0], receiptIds[1], receiptIds[2], password));
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new EngineException("Unexpected error: " + e.Message, e);
            }
        }

        Task<bool> IReceiptPrinting.PrintAsync(List<ReceiptLine> receiptLines)
        {
            try
            {
                dal.PrintTotals();
                foreach (ReceiptLine line in receiptLines)
                {
                    // A line starting with QR: in any letter case has the prefix removed and is
                    // printed with the flag set. The caller's ReceiptLine is changed in place.
                    if (line.Line.ToUpper().StartsWith("QR:"))
                    {
                        line.Line = line.Line.Replace("QR:", "");
                        dal.PrintMessage(line.Line, true);
                    }
                    else
                    {
                        dal.PrintMessage(line.Line, false);
                    }
                }
                return Task.Run(() => true);
            }
            catch
            {
                return Task.Run(() => false);
            }

        }
    }
}
