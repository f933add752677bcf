/*
 * Exposes each device and payment capability of a registered plugin as a blocking call that a host
 * makes by plugin ID. Each per-plugin method first resolves the plugin through GetPlugin, which by
 * default rejects uninitialised plugins. It then either type-tests plugin.EAM or plugin.EFT
 * against a capability interface or casts it directly, and waits on the plugin's task with
 * .Result, .Wait() or GetAwaiter().GetResult(). Faults that arrive as AggregateException are
 * turned into service errors by ExceptionHandler.HandleException, and a failed type test raises a
 * logged EA or EFT not-supported exception. Init and Terminate write the stored initialise flag
 * and set PluginInformation.Initialized, while InitAll and TerminateAll apply these across the
 * whole plugin list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Factory.Standard2;
using System.Diagnostics.CodeAnalysis;
using MelraRen.Core;
using MelveDex.Domain;
using PluginFactory = MelveDex.Factory.Standard2.PluginFactory;
using ExternalAccessoryType = MelveDex.Factory.Standard2.ExternalAccessoryType;
using LogService = MelraRen.Core.LogService;
using MelveDex.Core;
using Microsoft.AspNetCore.Components.Forms;
using System.Reflection.Emit;
using MelveDex.Domain.EFT;
using IECOM = MelveDex.Domain.ECOM.IECOM;
using PaymentMethodRequest = MelveDex.Domain.ECOM.PaymentMethodRequest;
using PaymentMethodResponse = MelveDex.Domain.ECOM.PaymentMethodResponse;
using CheckoutRequest = MelveDex.Domain.ECOM.CheckoutRequest;
using CheckoutResponse = MelveDex.Domain.ECOM.CheckoutResponse;
using RefundRequest = MelveDex.Domain.ECOM.RefundRequest;
using RefundResponse = MelveDex.Domain.ECOM.RefundResponse;
using MelveDex.Domain.ECOM;
using Microsoft.AspNetCore.SignalR;

namespace MelraRen
{
    
    public partial class EngineServiceController
    {
        /// <summary>
        /// Barcode calls go through the object that GetBarcodeReaderService returns rather than the
        /// plugin itself. They run without a try block, so an exception from the reader service
        /// reaches the caller untranslated. The returned bool is whatever the reader service
        /// reports.
        /// </summary>
        public bool OverrideScanEvent(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IBarcodeReader bcr)
            {
                IBarcodeReaderService bcReader = bcr.GetBarcodeReaderService();
                return bcReader.OverrideScanEvent();
            }
            else { throw GetEAMNotSupportedException("[BarcodeReader.OverrideScanEvent]"); }
        }

        public void PowerOff(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IBarcodeReader bcr)
            {
                IBarcodeReaderService bcReader = bcr.GetBarcodeReaderService();
                bcReader.PowerOff();
            }
            else { throw GetEAMNotSupportedException("[BarcodeReader.PowerOff]"); }
        }

        public void PowerOn(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IBarcodeReader bcr)
            {
                IBarcodeReaderService bcReader = bcr.GetBarcodeReaderService();
                bcReader.PowerOn();
            }
            else { throw GetEAMNotSupportedException("[BarcodeReader.PowerOn]"); }
        }

        /// <summary>
        /// The mode is passed straight to the reader service, and this method makes no check on the
        /// ScanMode value.
        /// </summary>
        public void SetMode(ScanMode mode, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IBarcodeReader bcr)
            {
                IBarcodeReaderService bcReader = bcr.GetBarcodeReaderService();
                bcReader.SetMode(mode);
            }
            else { throw GetEAMNotSupportedException("[IBarcodeReader.SetMode]"); }
        }

        /// <summary>
        /// The EAM is cast rather than type-tested. A plugin without ICaptureCustomerData therefore
        /// fails with InvalidCastException, outside the AggregateException handler, instead of with
        /// the not-supported exception the other capability methods raise.
        /// </summary>
        public virtual CustomerData CaptureCustomerData(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            try
            {
                return ((ICaptureCustomerData)plugin.EAM).CaptureCustomerDataAsync().Result;
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This method skips the initialisation check and answers UnInitialised for an
        /// uninitialised plugin without touching the device. For an initialised plugin, any failure
        /// of the status call, of any exception type, is swallowed and reported as Undefined. A
        /// missing or unknown plugin ID still throws, because GetPlugin runs outside the try.
        /// </summary>
        public virtual ConnectionStatus GetConnectionStatus(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId, false);
            try
            {
                return plugin.Initialized ? plugin.EAM.GetConnectionStatusAsync().Result : ConnectionStatus.UnInitialised;
            }
            catch
            {
                return ConnectionStatus.Undefined;
            }

        }

        public List<InterfaceTypes> GetPluginFeatures(string pluginId)
        {
            // Passing false lets the feature list be read before Init has been called.
            PluginInformation plugin = GetPlugin(pluginId, false);

            try
            {
                return plugin.EAM.GetPluginFeaturesAsync().Result;
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }
        }

        public void Init(string pluginId)
        {
            // Passing false is what allows Init to run on a plugin that is not yet initialised;
            // calling it on an initialised plugin runs InitAsync again.
            PluginInformation plugin = GetPlugin(pluginId, false);

            try
            {
                // The stored flag is written before the device call. If InitAsync fails, the
                // database still records the plugin as initialised while the in-memory flag stays
                // false, so InitAll will try it again on the next start.
                db.SetInitialiseStatus(pluginId, true);
                plugin.EAM.InitAsync().Wait();
                plugin.Initialized = true;
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }

        }

        public void Terminate(string pluginId)
        {
            // Unlike Init, this call requires an initialised plugin, so a second Terminate in a
            // row throws PluginNotInitialized.
            PluginInformation plugin = GetPlugin(pluginId);

            try
            {
                // The stored flag is cleared before TerminateAsync. A failed terminate therefore
                // leaves the database saying uninitialised while the plugin object still says
                // initialised.
                db.SetInitialiseStatus(pluginId, false);
                plugin.EAM.TerminateAsync().Wait();
                plugin.Initialized = false;
                // Subscribers to this plugin's status see UnInitialised only after TerminateAsync
                // succeeds; this line is not reached when the terminate faults.
                plugin.OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// At start-up: initialises again every plugin whose stored flag says it was initialised
        /// when the service stopped. A plugin that fails is logged and the others go on.
        /// </summary>
        public void InitAll()
        {
            // The list is loaded only if it is still null. On a first load, Initialized comes from
            // the stored flags; an already-loaded list keeps its in-memory flags.
            LoadPluginListFromDatabase();
            // ToList fixes the set of plugins to start before any Init runs.
            foreach (var plugin in localPluginList.Where(p => p.Initialized).ToList())
            {
                try
                {
                    // Init skips the initialisation check and writes the stored flag true again
                    // before calling the device.
                    Init(plugin.ID);
                }
                catch (Exception ex)
                {
                    // Only the message is logged and the exception is not rethrown, so InitAll
                    // returns normally even when every plugin fails.
                    logService.ServiceLog(LoggingLevel.ERROR, $"Init of {plugin.ID} failed: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// At shutdown: terminates every initialised plugin. The stored flags stay as they are, so
        /// InitAll brings the same plugins back on the next start.
        /// </summary>
        public IEnumerable<Task> TerminateAll()
        {
            LoadPluginListFromDatabase();
            // ToList starts every TerminateAsync before returning, rather than when the caller
            // enumerates the result. Each continuation logs a fault and then completes normally,
            // so waiting on the returned tasks never throws for a failed terminate. Neither
            // Initialized nor OnConnectionStatusChanged is touched here.
            return localPluginList.Where(p => p.Initialized).Select(p => p.EAM.TerminateAsync().ContinueWith(t =>
            {
                if (t.IsFaulted) logService.ServiceLog(LoggingLevel.ERROR, $"Terminate of {p.ID} failed: {t.Exception?.GetBaseException().Message}");
            })).ToList();
        }

        /// <summary>
        /// This returns the plugin's own map of property values and needs an initialised plugin
        /// whose EAM implements IProperties.
        /// </summary>
        public Dictionary<EAMProperties, string> GetProperties(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IProperties IP)
            {
                try
                {
                    return IP.GetPropertiesAsync().Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[IProperties.GetProperties]"); }
        }

        /// <summary>
        /// The value is passed as a string for every EAMProperties key, and any parsing or range
        /// check is left to the plugin. Wait() blocks until the plugin has finished storing it.
        /// </summary>
        public void SetProperty(EAMProperties property, string value, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IProperties IP)
            {
                try
                {
                    IP.SetPropertyAsync(property, value).Wait();
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[IProperties.GetProperties]"); }
        }

        /// <summary>
        /// This blocks until the plugin's IExternalConfiguration update completes. It is a separate
        /// capability from IProperties, so a plugin may support one without the other.
        /// </summary>
        public void Update(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IExternalConfiguration IP)
            {
                try
                {
                    IP.UpdateAsync().Wait();
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[IExternalConfiguration.Update]"); }
        }

        /// <summary>
        /// The request is forwarded unchanged, and the plugin's ReaderResponse is returned as is.
        /// </summary>
        public ReaderResponse Read(ReaderRequest readerRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IReader IP)
            {
                try
                {
                    return IP.ReadAsync(readerRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[IReader.Read]"); }
        }

        /// <summary>
        /// The plugin method is synchronous here, so the AggregateException handler applies only if
        /// the implementation itself throws one. displayTime is passed through, and this method
        /// checks neither its unit nor its range.
        /// </summary>
        public void DisplayOnTerminalScreen(string text, int displayTime, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is global::MelveDex.Domain.EAM.IDisplayOnTerminalScreen IP)
            {
                try
                {
                    IP.DisplayOnTerminalScreen(text, displayTime);
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[IDisplayOnScreen.DisplayOnTerminalScreen]"); }
        }

        /// <summary>
        /// Line-item calls reach the service from GetLineItemsService. That service is fetched
        /// outside the try, so a failure while obtaining it is not translated.
        /// </summary>
        public LineItemResult AddLineItems(AddLineItemRequest request, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is ILineItems IP)
            {
                ILineItemsService lineItemsService = IP.GetLineItemsService();
                try
                {
                   return lineItemsService.AddLineItems(request).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[ILineItemsService.AddLineItems]"); }
        }

        public LineItemResult RemoveAllLineItems(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is ILineItems IP)
            {
                ILineItemsService lineItemsService = IP.GetLineItemsService();
                try
                {
                    return lineItemsService.RemoveAllLineItems().Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[ILineItemsService.RemoveAllItems]"); }
        }

        /// <summary>
        /// Two capabilities are needed: the EAM must implement ILineItems, and its service must
        /// also implement ILineItemsDisplay. If either check fails, control falls through to the
        /// single throw at the end.
        /// </summary>
        public LineItemResult ShowLineItemScreen(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is ILineItems IP)
            {
                ILineItemsService lineItemsService = IP.GetLineItemsService();
                if (lineItemsService is ILineItemsDisplay lineItemsDisplay)
                {
                    try
                    {
                        return lineItemsDisplay.ShowLineItemScreen().Result;
                    }
                    catch (AggregateException ex)
                    {
                        throw ExceptionHandler.HandleException(ex);
                    }
                }
            }
            throw GetEAMNotSupportedException("[ILineItemsService.ILineItemsDisplay.ShowLineItemScreen]");
        }

        /// <summary>
        /// The same two-level check applies, but here the service must implement
        /// ILineItemsManagement. RemoveLineItem below uses that interface too, while AddLineItems
        /// and RemoveAllLineItems need only the base service.
        /// </summary>
        public LineItemResult UpdateLineItem(UpdateLineItemRequest request, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is ILineItems IP)
            {
                ILineItemsService lineItemsService = IP.GetLineItemsService();
                if (lineItemsService is ILineItemsManagement LIM)
                {
                    try
                    {
                        return LIM.UpdateLineItem(request).Result;
                    }
                    catch (AggregateException ex)
                    {
                        throw ExceptionHandler.HandleException(ex);
                    }
                }
            }
            throw GetEAMNotSupportedException("[ILineItemsService.ILineItemsManagement.UpdateLineItem]");
        }

        public LineItemResult RemoveLineItem(RemoveLineItemRequest request, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is ILineItems IP)
            {
                ILineItemsService lineItemsService = IP.GetLineItemsService();
                if (lineItemsService is ILineItemsManagement LIM)
                {
                    try
                    {
                        return LIM.RemoveLineItem(request).Result;
                    }
                    catch (AggregateException ex)
                    {
                        throw ExceptionHandler.HandleException(ex);
                    }
                }
            }
            throw GetEAMNotSupportedException("[ILineItemsService.ILineItemsManagement.RemoveLineItem]");
        }

        /// <summary>
        /// IsPaired and UnpairDevice need IPair, while the two PairDevice overloads test
        /// IPairOnTerminal and IPairOnPOS instead.
        /// </summary>
        public bool IsPaired(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPair IP)
            {
                try
                {
                    return IP.IsPairedAsync().Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[IPair.IsPaired]"); }
        }

        public bool UnpairDevice(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPair IP)
            {
                try
                {
                    return IP.UnpairDeviceAsync().Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[IPair.UnpairDevice]"); }
        }

        /// <summary>
        /// This overload is for plugins where the terminal produces the pairing code. That code is
        /// raised through PairingCodeCreated, which LoadEvents wires to the plugin's handler.
        /// </summary>
        public bool PairDevice(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPairOnTerminal IP)
            {
                try
                {
                    return IP.PairDeviceAsync().Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[IPair.IPairOnTerminal.PairDevice]"); }
        }

        /// <summary>
        /// Overload resolution picks this one when the caller supplies a pairing code, and the EAM
        /// must implement IPairOnPOS.
        /// </summary>
        public bool PairDevice(string pairingCode, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPairOnPOS IP)
            {
                try
                {
                    return IP.PairDeviceAsync(pairingCode).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEAMNotSupportedException("[IPair.IPairOnPOS.PairDevice]"); }
        }

        /// <summary>
        /// Printer calls have a two-level check: the EAM must implement IPrinter, and the object
        /// from GetPrinterService must implement the specific printing interface. This method,
        /// LineFeed, bitmap Print, receipt Print and the font methods report a missing interface
        /// with GetEFTNotSupportedException. Text Print and the reprint methods use
        /// GetEAMNotSupportedException, so callers see different exception types.
        /// </summary>
        public void FinishOnLineFeed(string pluginId, bool activate = true)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPrinter IP)
            {
                IPrinterService printerService = IP.GetPrinterService();
                if (printerService is ILineFeedPrinting LIM)
                {
                    // There is no try here, so an exception from the printing service passes
                    // through as thrown.
                    LIM.FinishOnLineFeed(activate);
                    return;
                }
            }
            throw GetEFTNotSupportedException("[IPrinter.IPrinterService.FinishOnLineFeed]");
        }

        public bool LineFeed(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPrinter IP)
            {
                IPrinterService printerService = IP.GetPrinterService();
                if (printerService is ILineFeedPrinting LIM)
                {
                    try
                    {
                        return LIM.LineFeed().Result;
                    }
                    catch (AggregateException ex)
                    {
                        throw ExceptionHandler.HandleException(ex);
                    }
                }
            }
            throw GetEFTNotSupportedException("[IPrinter.IPrinterService.LineFeed]");
        }

        /// <summary>
        /// The bitmap is typed object and is handed on together with bitmapType. Which runtime
        /// types are accepted is up to the plugin's IBitmapPrinting.
        /// </summary>
        public bool Print(object bitmap, BitmapType bitmapType, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPrinter IP)
            {
                IPrinterService printerService = IP.GetPrinterService();
                if (printerService is IBitmapPrinting LIM)
                {
                    try
                    {
                        return LIM.PrintAsync(bitmap, bitmapType).Result;
                    }
                    catch (AggregateException ex)
                    {
                        throw ExceptionHandler.HandleException(ex);
                    }
                }
            }
            throw GetEFTNotSupportedException("[IPrinter.IBitmapPrinting.Print]");
        }

        /// <summary>
        /// The path string goes straight to the font handler, and no existence check is made here.
        /// </summary>
        public void SetAbsolutePath(string absoluteFilePath, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPrinter IP)
            {
                IPrinterService printerService = IP.GetPrinterService();
                if (printerService is IPrinterFontHandle LIM)
                {
                    LIM.SetAbsolutePath(absoluteFilePath);
                    return;
                }
            }
            throw GetEFTNotSupportedException("[IPrinter.IPrinterFontHandle.SetAbsolutePath]");
        }

        public string GetFontFamily(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPrinter IP)
            {
                IPrinterService printerService = IP.GetPrinterService();
                if (printerService is IPrinterFontHandle LIM)
                {
                    return LIM.GetFontFamily();
                }
            }
            throw GetEFTNotSupportedException("[IPrinter.IPrinterFontHandle.GetFontFamily]");
        }

        /// <summary>
        /// Overload resolution picks this one for a List&lt;ReceiptLine&gt;, the string overload
        /// below for plain text and the one above for a bitmap. Each needs a different printing
        /// interface on the same printer service.
        /// </summary>
        public bool Print(List<ReceiptLine> printBuffer, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPrinter IP)
            {
                IPrinterService printerService = IP.GetPrinterService();
                if (printerService is IReceiptPrinting LIM)
                {
                    try
                    {
                        return LIM.PrintAsync(printBuffer).Result;
                    }
                    catch (AggregateException ex)
                    {
                        throw ExceptionHandler.HandleException(ex);
                    }
                }
            }
            throw GetEFTNotSupportedException("[IPrinter.IReceiptPrinting.Print]");
        }

        public bool Print(string text, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPrinter IP)
            {
                IPrinterService printerService = IP.GetPrinterService();
                if (printerService is ITextPrinting LIM)
                {
                    try
                    {
                        return LIM.PrintAsync(text).Result;
                    }
                    catch (AggregateException ex)
                    {
                        throw ExceptionHandler.HandleException(ex);
                    }
                }
            }
            throw GetEAMNotSupportedException("[IPrinter.ITextPrinting.Print]");
        }

        /// <summary>
        /// Wait() sits outside any try, so a fault reaches the caller as an AggregateException
        /// rather than through ExceptionHandler. ReprintReceipt below behaves the same way.
        /// </summary>
        public void ReprintLast(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPrinter IP)
            {
                IPrinterService printerService = IP.GetPrinterService();
                if (printerService is IReprintLast LIM)
                {
                    LIM.PrintAsync().Wait();
                    return;
                }
            }
            throw GetEAMNotSupportedException("[IPrinter.IReprintLast.ReprintLast]");
        }

        public void ReprintReceipt(TransactionIdentification ids, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EAM is IPrinter IP)
            {
                IPrinterService printerService = IP.GetPrinterService();
                if (printerService is IReprintReceipt LIM)
                {
                    LIM.PrintAsync(ids).Wait();
                    return;
                }
            }
            throw GetEAMNotSupportedException("[IPrinter.IReprintReceipt.ReprintReceipt]");
        }

        /// <summary>
        /// The EFT object is cast to IECOM rather than tested, so a plugin without it fails with
        /// InvalidCastException.
        /// </summary>
        public PaymentMethodResponse AddPaymentMethod(PaymentMethodRequest paymentMethodRequest, string pluginId, string connectionId)
        {
            PluginInformation plugin = GetPlugin(pluginId);
            try
            {
                // GetResult rethrows the task's own exception rather than an AggregateException.
                // The catch below therefore sees only failures that are themselves
                // AggregateExceptions, and other failures reach the caller as thrown; the same
                // holds for the other GetResult calls.
                return ((IECOM)plugin.EFT).AddPaymentMethodAsync(paymentMethodRequest, connectionId).ConfigureAwait(true).GetAwaiter().GetResult();
            }
            catch (AggregateException ex)
            {
                throw MelraRen.Core.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This follows the same pattern as AddPaymentMethod, with the caller's connectionId
        /// forwarded to the plugin alongside the request.
        /// </summary>
        public CheckoutResponse Checkout(CheckoutRequest request, string pluginId, string connectionId)
        {
            PluginInformation plugin = GetPlugin(pluginId);
            try
            {
                return ((IECOM)plugin.EFT).CheckoutAsync(request, connectionId).ConfigureAwait(true).GetAwaiter().GetResult();
            }
            catch (AggregateException ex)
            {
                throw MelraRen.Core.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This overload takes the ECOM RefundRequest and a connectionId. The two-argument Refund
        /// further down takes the EFT RefundRequest and goes through IPED.
        /// </summary>
        public RefundResponse Refund(RefundRequest request, string pluginId, string connectionId)
        {
            PluginInformation plugin = GetPlugin(pluginId);
            try
            {
                return ((IECOM)plugin.EFT).RefundAsync(request, connectionId).ConfigureAwait(true).GetAwaiter().GetResult();
            }
            catch (AggregateException ex)
            {
                throw MelraRen.Core.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This overload is chosen for a Payment argument and is answered by the ECOM plugin
        /// without a connectionId. The overload taking TransactionIdentification goes through
        /// IGetTransaction instead and returns a TransactionResponse.
        /// </summary>
        public CheckoutResponse GetTransaction(Payment payment, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);
            try
            {
                return ((IECOM)plugin.EFT).GetTransactionAsync(payment).ConfigureAwait(true).GetAwaiter().GetResult();
            }
            catch (AggregateException ex)
            {
                throw MelraRen.Core.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This hands a CheckoutResponse received from outside back to the plugin and returns
        /// nothing. The EFT object must implement IWebhookReceiver, and the cast throws
        /// InvalidCastException if it does not.
        /// </summary>
        public void ReturnResponseFromWebhook(CheckoutResponse response, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);
            try
            {
                ((IWebhookReceiver)plugin.EFT).ResponseRecievedAsync(response).ConfigureAwait(true).GetAwaiter().GetResult();
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The amount breakdown is forwarded unchanged, and the plugin's TransactionResponse is
        /// returned.
        /// </summary>
        public TransactionResponse ConfirmAmount(AmountBreakdown amountBreakdown, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IAmountConfirmation IP)
            {
                try
                {
                    return IP.ConfirmAmountAsync(amountBreakdown).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IAmountConfirmation.ConfirmAmount]"); }
        }

        public TransactionResponse ConfirmVoiceAuthentication(string authorisationNumber, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IVoiceAuthentication IP)
            {
                try
                {
                    return IP.ConfirmVoiceAuthenticationAsync(authorisationNumber).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IVoiceAuthentication.ConfirmVoiceAuthentication]"); }
        }

        /// <summary>
        /// The card data string is forwarded as given, and no format check is made here.
        /// </summary>
        public TransactionResponse VerifyCardData(string cardData, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is ICardVerification IP)
            {
                try
                {
                    return IP.VerifyCardDataAsync(cardData).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[ICardVerification.VerifyCardData]"); }
        }

        /// <summary>
        /// signatureConfirmation is forwarded as is, and the plugin decides how the transaction
        /// proceeds.
        /// </summary>
        public TransactionResponse VerifySignature(bool signatureConfirmation, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is ISignatureVerification IP)
            {
                try
                {
                    return IP.VerifySignatureAsync(signatureConfirmation).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[ISignatureVerification.VerifySignature]"); }
        }

        public TransactionResponse Verify(List<Verification> verification, TransactionIdentification ids, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IVerification IP)
            {
                try
                {
                    // The entries are rewritten in place, so the caller's list holds the converted
                    // values after the call, even if VerifyAsync then fails.
                    foreach(var verify in verification)
                    {
                        if (verify.DataType == DataType.Bool)
                        {
                            // VerificationService.ParseBoolean runs only for bool_v entries, string ones
                            // are handed on as their text, others pass through untouched. A null list throws
                            // NullReferenceException, which the AggregateException handler does
                            // not catch.
                            verify.Value = VerificationService.ParseBoolean(verify.Value);
                        }
                        else if (verify.DataType == DataType.String)
                        {
                            verify.Value = verify.Value?.ToString();
                        }
                    }
                    return IP.VerifyAsync(verification, ids).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IVerification.Verify]"); }
        }

        /// <summary>
        /// This method skips the initialisation check and fills a new DTO from plugin.EFT through
        /// SetFlags. The catch applies only if SetFlags throws an AggregateException.
        /// </summary>
        public global::MelveDex.Domain.EFT.FeatureFlag.PayFeatureFlagDTO GetPayFeatureFlags(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId, false);
            try
            {
                var dto = new global::MelveDex.Domain.EFT.FeatureFlag.PayFeatureFlagDTO();
                dto.SetFlags(plugin.EFT);
                return dto;
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The EFT object is cast to IPED directly. This cast is also made by GetLastTransaction,
        /// Purchase, the EFT Refund and Void, so a plugin without IPED fails with
        /// InvalidCastException, outside the AggregateException handler.
        /// </summary>
        public string GetLastRawTransactionData(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            try
            {
                return ((IPED)plugin.EFT).GetLastRawTransactionDataAsync().ConfigureAwait(true).GetAwaiter().GetResult();
            }
            catch (AggregateException ex)
            {
                throw MelraRen.Core.ExceptionHandler.HandleException(ex);
            }
        }

        public TransactionResponse GetLastTransaction(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            try
            {
                return ((IPED)plugin.EFT).GetLastTransactionAsync().Result;
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The request goes straight to the plugin, and no amount or field checks are made in this
        /// method.
        /// </summary>
        public TransactionResponse Purchase(PurchaseRequest purchaseRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            try
            {
                return ((IPED)plugin.EFT).PurchaseAsync(purchaseRequest).Result;
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This overload takes the EFT RefundRequest, named in full to tell it apart from the ECOM
        /// RefundRequest alias used by the three-argument Refund above.
        /// </summary>
        public TransactionResponse Refund(global::MelveDex.Domain.EFT.RefundRequest refundRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            try
            {
                return ((IPED)plugin.EFT).RefundAsync(refundRequest).Result;
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }
        }

        public TransactionResponse Void(VoidRequest voidRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            try
            {
                return ((IPED)plugin.EFT).VoidAsync(voidRequest).Result;
            }
            catch (AggregateException ex)
            {
                throw ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The session is opened against the given transaction ID, and FinishSession below takes no
        /// ID, so which session it closes is left to the plugin.
        /// </summary>
        public SessionResponse StartSession(string transactionId, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is ISession IP)
            {
                try
                {
                    return IP.StartSessionAsync(transactionId).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[ISession.StartSessionAsync]"); }
        }

        public SessionResponse FinishSession(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is ISession IRM)
            {
                try
                {
                   return IRM.FinishSessionAsync().Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[ISession.FinishSessionAsync]"); }
        }

        /// <summary>
        /// This blocks until the plugin's CancelAsync completes and returns nothing; the outcome is
        /// visible only as an exception.
        /// </summary>
        public void Cancel(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is ICancel IP)
            {
                try
                {
                    IP.CancelAsync().Wait();
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[ICancel.CancelAsync]"); }
        }

        /// <summary>
        /// XReport and ZReport both need IReport and return the plugin's ReportResponse unchanged.
        /// </summary>
        public ReportResponse XReport(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IReport IP)
            {
                try
                {
                    return IP.XReportAsync().Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IReport.XReportAsync]"); }
        }

        public ReportResponse ZReport(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IReport IP)
            {
                try
                {
                    return IP.ZReportAsync().Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IReport.ZReportAsync]"); }
        }

        /// <summary>
        /// This takes the same PurchaseRequest as Purchase but requires IOfflineEFT, which is
        /// tested rather than cast.
        /// </summary>
        public TransactionResponse PurchaseOffline(PurchaseRequest purchaseRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IOfflineEFT IP)
            {
                try
                {
                    return IP.PurchaseOfflineAsync(purchaseRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IOfflineEFT.PurchaseOfflineAsync]"); }
        }

        /// <summary>
        /// The dictionary comes straight from the plugin, and its keys are defined by the plugin.
        /// </summary>
        public Dictionary<string, string> GetCardData(string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is ICardData IP)
            {
                try
                {
                    return IP.GetCardData().Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[ICardData.GetCardData]"); }
        }

        /// <summary>
        /// displayText is forwarded to the plugin, and the captured Signature is returned as
        /// produced.
        /// </summary>
        public Signature SignatureCapture(string displayText, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is ISignature IS)
            {
                try
                {
                    return IS.SignatureCapture(displayText).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[ISignature.SignatureCapture]"); }
        }

        /// <summary>
        /// This overload is chosen for a TransactionIdentification and needs IGetTransaction.
        /// </summary>
        public TransactionResponse GetTransaction(TransactionIdentification transactionIdentification, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IGetTransaction IGT)
            {
                try
                {
                    return IGT.GetTransactionAsync(transactionIdentification).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IGetTransaction.GetTransactionAsync]"); }
        }

        /// <summary>
        /// This uses the same lookup as GetTransaction above but returns the plugin's raw string
        /// instead of a TransactionResponse.
        /// </summary>
        public string GetRawTransaction(TransactionIdentification transactionIdentification, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IGetTransaction IGT)
            {
                try
                {
                    return IGT.GetRawTransactionAsync(transactionIdentification).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IGetTransaction.GetRawTransactionAsync]"); }
        }

        /// <summary>
        /// The EFT object must implement IStoredCredential, which is named in full from the Token
        /// namespace.
        /// </summary>
        public TransactionResponse CreateToken(global::MelveDex.Domain.EFT.Token.TokenRequest tokenRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is global::MelveDex.Domain.EFT.Token.IStoredCredential It)
            {
                try
                {
                    return It.CreateTokenAsync(tokenRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IStoredCredential.CreateTokenAsync]"); }
        }

        /// <summary>
        /// Gift-card calls go through the service from GetGiftCardService. That service is fetched
        /// outside the try, so a failure while obtaining it is not translated. AddValue,
        /// BalanceInquiry, CloseCard and Deactivate below follow the same steps.
        /// </summary>
        public GiftCardResponse Activate(GiftCardRequest giftCardRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is global::MelveDex.Domain.EFT.IGiftCard IS)
            {
                IGiftCardService giftCardService = IS.GetGiftCardService();
                try
                {
                    return giftCardService.ActivateAsync(giftCardRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IGiftCard.IGiftCardService.Activate]"); }
        }

        public GiftCardResponse AddValue(GiftCardRequest giftCardRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is global::MelveDex.Domain.EFT.IGiftCard IS)
            {
                IGiftCardService giftCardService = IS.GetGiftCardService();
                try
                {
                    return giftCardService.AddValueAsync(giftCardRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IGiftCard.IGiftCardService.AddValue]"); }
        }
        public GiftCardResponse BalanceInquiry(GiftCardRequest giftCardRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is global::MelveDex.Domain.EFT.IGiftCard IS)
            {
                IGiftCardService giftCardService = IS.GetGiftCardService();
                try
                {
                    return giftCardService.BalanceInquiryAsync(giftCardRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IGiftCard.IGiftCardService.BalanceInquiry]"); }
        }

        public GiftCardResponse CloseCard(GiftCardRequest giftCardRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is global::MelveDex.Domain.EFT.IGiftCard IS)
            {
                IGiftCardService giftCardService = IS.GetGiftCardService();
                try
                {
                    return giftCardService.CloseCardAsync(giftCardRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IGiftCard.IGiftCardService.CloseCard]"); }
        }

        public GiftCardResponse Deactivate(GiftCardRequest giftCardRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is global::MelveDex.Domain.EFT.IGiftCard IS)
            {
                IGiftCardService giftCardService = IS.GetGiftCardService();
                try
                {
                    return giftCardService.DeactivateAsync(giftCardRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IGiftCard.IGiftCardService.Deactivate]"); }
        }

        /// <summary>
        /// This takes a VoidRequest, the same type Void uses, but is answered by IPreAuth rather
        /// than IPED.
        /// </summary>
        public TransactionResponse CancelPreAuth(VoidRequest voidRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IPreAuth IP)
            {
                try
                {
                    return IP.CancelPreAuthAsync(voidRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IPreAuth.CancelPreAuthAsync]"); }
        }

        public TransactionResponse FinalizePreAuth(FinalizePreAuthRequest finalizePreAuthRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IPreAuth IP)
            {
                try
                {
                    return IP.FinalizePreAuthAsync(finalizePreAuthRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IPreAuth.FinalizePreAuthAsync]"); }
        }

        public TransactionResponse PreAuth(PurchaseRequest purchaseRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IPreAuth IP)
            {
                try
                {
                    return IP.PreAuthAsync(purchaseRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IPreAuth.PreAuthAsync]"); }
        }

        /// <summary>
        /// This takes a PurchaseRequest like PreAuth, and the plugin decides how it relates to an
        /// earlier pre-authorisation.
        /// </summary>
        public TransactionResponse UpdatePreAuth(PurchaseRequest purchaseRequest, string pluginId)
        {
            PluginInformation plugin = GetPlugin(pluginId);

            if (plugin.EFT is IPreAuth IP)
            {
                try
                {
                    return IP.UpdatePreAuthAsync(purchaseRequest).Result;
                }
                catch (AggregateException ex)
                {
                    throw ExceptionHandler.HandleException(ex);
                }
            }
            else { throw GetEFTNotSupportedException("[IPreAuth.UpdatePreAuth]"); }
        }
    }
}
