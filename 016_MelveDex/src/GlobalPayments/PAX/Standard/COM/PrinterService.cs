using System;
using System.Threading.Tasks;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.GlobalPayments.PAX.Standard;

namespace GlobalPayments.PAX.Standard.COM
{
    /// <summary>
    /// The class providing printer related features.
    /// </summary>
    internal class PrinterService : IReprintLast, IReprint, IPrinterService
    {
        private readonly EAManagement eam;

        /// <summary>
        /// The event indicates printout progress.
        /// </summary>
        /// <remarks>
        /// Handlers added to this event are not called.
        /// </remarks>
        public event PrintingStatus PrintingEvent
        {
            // Empty accessors accept subscriptions without storing them, so the event never fires
            // and removal is harmless.
            add { }
            remove { }
        }

        public PrinterService(EAManagement eam)
        {
            this.eam = eam;
        }

        /// <summary>
        /// Print the last transaction.
        /// </summary>
        /// <returns>
        /// This method returns a Task takes no parameter and returns nothing.
        /// </returns>
        public async Task PrintAsync()
        {
            // The response string is awaited but discarded, so a terminal error reply is never
            // parsed here; only transport failures from SendAndReceive surface to the caller.
            await eam.DAL.SendAndReceive(RequestHandler.CreatePrintLastTransactionRequest(
                eam.GetSettingsService().GetValueString(SettingType.MerchantID), eam.GetSettingsService().GetValueString(SettingType.Secret)));
        }
    }
}
