/*
 * Exposes the payment engine to SignalR clients. Apart from RegisterToAllEvents, each hub method
 * passes its arguments to the shared EngineServiceController.Instance and returns that call's
 * result, if any, unchanged. The hub has no fields, so it keeps no state of its own. Most device,
 * printing, transaction, gift-card and settings methods first add the calling connection to a
 * SignalR group named after the plugin id, so anything later sent to that group also reaches the
 * caller. The plugin-management calls skip that step. The three e-commerce calls pass the
 * connection id to the engine instead. The constructor hands the engine a fresh hub context each
 * time SignalR builds the hub.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using MelveDex;
using MelveDex.Domain;
using MelveDex.Domain.ECOM;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.FeatureFlag;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Factory.Standard2;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;

namespace MelraRen
{
    /// <summary>
    /// Every hub method returns a plain value rather than a Task, so each SignalR invocation waits
    /// until its engine call has returned. Because the class is itself named MelveDex, that name
    /// inside the class refers to the class and not to the namespace of the same name.
    /// </summary>
    public class MelveDex : Hub
    {
        /// <summary>
        /// Puts the caller into the new plugin's group before registering it. It then broadcasts
        /// the whole updated plugin list, not just the new entry, to every connected client as
        /// PluginAdded.
        /// </summary>
        public void AddPaymentPlugin(ExternalAccessoryType pspType, string id)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, id);
            EngineServiceController.Instance.AddPaymentPlugin(pspType, id);
            Clients.All.SendAsync("PluginAdded", EngineServiceController.Instance.GetAllPaymentPlugins());
        }

        /// <summary>
        /// Neither joins a group nor broadcasts from the hub, unlike AddPaymentPlugin.
        /// </summary>
        public void RemovePaymentPlugin(string id)
        {
            EngineServiceController.Instance.RemovePaymentPlugin(id);
        }

        public void RemoveAllPaymentPlugins()
        {
            EngineServiceController.Instance.RemoveAllPaymentPlugins();
        }

        public List<TerminalConnection> GetAllPaymentPlugins()
        {
            return EngineServiceController.Instance.GetAllPaymentPlugins();
        }

        public List<SupportedPlugin> GetSupportedPlugins()
        {
            return EngineServiceController.Instance.GetSupportedPlugins();
        }

        /// <summary>
        /// Needs the plugin type as well as the id, unlike the per-plugin calls below that take
        /// only the id. The log comes back as a raw byte array.
        /// </summary>
        public byte[] GetLog(ExternalAccessoryType pspType, string id)
        {
            return EngineServiceController.Instance.GetLog(pspType, id);
        }

        public List<object> GetConnectionTypes()
        {
            return EngineServiceController.Instance.GetConnectionTypes();
        }

        /// <summary>
        /// Takes no plugin id, so no group is joined and the level is handed to the engine without
        /// naming a terminal.
        /// </summary>
        public void SetLogLevel(LoggingLevel level)
        {
            EngineServiceController.Instance.SetLoggingLevel(level);
        }

        public LoggingLevel GetLogLevel()
        {
            return EngineServiceController.Instance.GetLoggingLevel();
        }

        /// <summary>
        /// From here on, each per-plugin method adds Context.ConnectionId to the group named by
        /// pluginId before calling the engine. A connection already in the group simply stays in
        /// it, so calling many of these methods does not pile up memberships.
        /// </summary>
        public bool BarcodeReaderOverrideScanEvent(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.OverrideScanEvent(pluginId);
        }

        public void BarcodeReaderPowerOff(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.PowerOff(pluginId);
        }

        public void BarcodeReaderPowerOn(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.PowerOn(pluginId);
        }


        public void BarcodeReaderSetMode(ScanMode mode, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.SetMode(mode, pluginId);
        }


        public CustomerData CaptureCustomerData(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.CaptureCustomerData(pluginId);
        }

        public ConnectionStatus GetConnectionStatus(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetConnectionStatus(pluginId);
        }

        public List<InterfaceTypes> GetPluginFeatures(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetPluginFeatures(pluginId);
        }

        /// <summary>
        /// Init and Terminate act on one plugin. PayService uses the engine's InitAll and
        /// TerminateAll for service start-up and shutdown.
        /// </summary>
        public void Init(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.Init(pluginId);
        }

        public void Terminate(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.Terminate(pluginId);
        }

        /// <summary>
        /// Properties are read as a map from EAMProperties to text values. SetProperty below
        /// changes one entry at a time, with its value also passed as text.
        /// </summary>
        public Dictionary<EAMProperties, string> GetProperties(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetProperties(pluginId);
        }

        public void SetProperty(EAMProperties property, string value, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.SetProperty(property, value, pluginId);
        }

        public void Update(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.Update(pluginId);
        }

        public ReaderResponse Read(ReaderRequest readerRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Read(readerRequest, pluginId);
        }

        /// <summary>
        /// displayTime is forwarded as given; the hub checks neither its range nor its unit.
        /// </summary>
        public void DisplayOnTerminalScreen(string text, int displayTime, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.DisplayOnTerminalScreen(text, displayTime, pluginId);
        }

        /// <summary>
        /// Each line-item call returns its own LineItemResult from the engine, so the client can
        /// check every add, update or removal separately.
        /// </summary>
        public LineItemResult AddLineItems(AddLineItemRequest request, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.AddLineItems(request, pluginId);
        }

        public LineItemResult RemoveAllLineItems(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.RemoveAllLineItems(pluginId);
        }

        public LineItemResult ShowLineItemScreen(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.ShowLineItemScreen(pluginId);
        }

        public LineItemResult UpdateLineItem(UpdateLineItemRequest request, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.UpdateLineItem(request, pluginId);
        }

        public LineItemResult RemoveLineItem(RemoveLineItemRequest request, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.RemoveLineItem(request, pluginId);
        }

        public bool IsPaired(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.IsPaired(pluginId);
        }

        public bool UnpairDevice(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.UnpairDevice(pluginId);
        }

        /// <summary>
        /// PairOnTerminal and PairOnPOS both map to the engine's PairDevice overloads: one without
        /// a code and one with the pairingCode supplied by the client.
        /// </summary>
        public bool PairOnTerminal(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.PairDevice(pluginId);
        }

        public bool PairOnPOS(string pairingCode, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.PairDevice(pairingCode, pluginId);
        }

        /// <summary>
        /// The parameter order (activate, pluginId) is swapped when calling the engine, whose
        /// FinishOnLineFeed takes pluginId first; keep both sides in step when changing either
        /// signature.
        /// </summary>
        public void FinishOnLineFeed(bool activate, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.FinishOnLineFeed(pluginId, activate);
        }

        public bool LineFeed(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.LineFeed(pluginId);
        }

        /// <summary>
        /// The three print methods reach different engine Print overloads: a bitmap with its
        /// BitmapType, a list of ReceiptLine, or plain text. C# picks the overload from the
        /// argument types, so changing a parameter type here can quietly select another one.
        /// </summary>
        public bool PrintBitmap(object bitmap, BitmapType bitmapType, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Print(bitmap, bitmapType, pluginId);
        }

        public void SetAbsolutePath(string absoluteFilePath, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.SetAbsolutePath(absoluteFilePath, pluginId);
        }


        public string GetFontFamily(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetFontFamily(pluginId);
        }

        public bool PrintReceipt(List<ReceiptLine> printBuffer, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Print(printBuffer, pluginId);
        }

        public bool PrintText(string text, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Print(text, pluginId);
        }

        /// <summary>
        /// ReprintLast names no transaction, while ReprintReceipt below identifies the receipt
        /// through TransactionIdentification.
        /// </summary>
        public void ReprintLast(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.ReprintLast(pluginId);
        }

        public void ReprintReceipt(TransactionIdentification ids, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.ReprintReceipt(ids, pluginId);
        }


        /// <summary>
        /// The e-commerce calls do not join the plugin group; they hand the caller's connection id
        /// to the engine along with the request. Despite the Async suffix, they return their
        /// response directly.
        /// </summary>
        public PaymentMethodResponse AddPaymentMethodAsync(PaymentMethodRequest paymentMethodRequest, string pluginId)
        {
            return EngineServiceController.Instance.AddPaymentMethod(paymentMethodRequest, pluginId, Context.ConnectionId);
        }
        
        public CheckoutResponse CheckoutAsync(CheckoutRequest request, string pluginId)
        {
            return EngineServiceController.Instance.Checkout(request, pluginId, Context.ConnectionId);
        }

        /// <summary>
        /// The global:: prefix is required because inside this class MelveDex means the hub itself,
        /// so MelveDex.Domain would be looked up as a member of the class. The full path also
        /// settles which RefundRequest is meant, since the ECOM and EFT using directives both bring
        /// in a type with that name.
        /// </summary>
        public RefundResponse RefundAsync(global::MelveDex.Domain.ECOM.RefundRequest request, string pluginId)
        {
            return EngineServiceController.Instance.Refund(request, pluginId, Context.ConnectionId);
        }

        /// <summary>
        /// Looks up an e-commerce payment by Payment. Unlike the three calls above, it neither
        /// joins a group nor passes the connection id; the EFT GetTransaction further down takes
        /// TransactionIdentification instead.
        /// </summary>
        public CheckoutResponse GetTransactionAsync(Payment payment, string pluginId)
        {
            return EngineServiceController.Instance.GetTransaction(payment, pluginId);
        }

        /// <summary>
        /// ConfirmAmount, ConfirmVoiceAuthentication, VerifyCardData and VerifySignature each
        /// forward one client input for the given plugin and return a TransactionResponse. Verify
        /// below forwards a whole list of Verification entries together with the transaction's ids.
        /// </summary>
        public TransactionResponse ConfirmAmount(AmountBreakdown amountBreakdown, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.ConfirmAmount(amountBreakdown, pluginId);
        }

        public TransactionResponse ConfirmVoiceAuthentication(string authorisationNumber, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.ConfirmVoiceAuthentication(authorisationNumber, pluginId);
        }

        public TransactionResponse VerifyCardData(string cardData, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.VerifyCardData(cardData, pluginId);
        }

        public TransactionResponse VerifySignature(bool signatureConfirmation, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.VerifySignature(signatureConfirmation, pluginId);
        }

        public TransactionResponse Verify(List<Verification> verification, TransactionIdentification ids, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Verify(verification, ids, pluginId);
        }

        /// <summary>
        /// The raw variants return the engine's data as a string, while GetLastTransaction and
        /// GetTransaction return the structured TransactionResponse.
        /// </summary>
        public string GetLastRawTransactionData(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetLastRawTransactionData(pluginId);
        }

        public TransactionResponse GetLastTransaction(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetLastTransaction(pluginId);
        }

        public TransactionResponse Purchase(PurchaseRequest purchaseRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Purchase(purchaseRequest, pluginId);
        }

        /// <summary>
        /// This is the EFT refund, using the fully qualified EFT RefundRequest. It is separate from
        /// RefundAsync above, which takes the ECOM type and also passes the connection id.
        /// </summary>
        public TransactionResponse Refund(global::MelveDex.Domain.EFT.RefundRequest refundRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Refund(refundRequest, pluginId);
        }

        public TransactionResponse Void(VoidRequest voidRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Void(voidRequest, pluginId);
        }

        /// <summary>
        /// StartSession names a transaction id, but FinishSession names only the plugin.
        /// </summary>
        public SessionResponse StartSession(string transactionId, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.StartSession(transactionId, pluginId);
        }

        public SessionResponse FinishSession(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.FinishSession(pluginId);
        }

        public void Cancel(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            EngineServiceController.Instance.Cancel(pluginId);
        }

        public ReportResponse XReport(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.XReport(pluginId);
        }

        public ReportResponse ZReport(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.ZReport(pluginId);
        }

        /// <summary>
        /// Purchase, PurchaseOffline, PreAuth and UpdatePreAuth all take the same PurchaseRequest
        /// type; only the engine method chosen differs.
        /// </summary>
        public TransactionResponse PurchaseOffline(PurchaseRequest purchaseRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.PurchaseOffline(purchaseRequest, pluginId);
        }

        public Dictionary<string, string> GetCardData(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetCardData(pluginId);
        }

        /// <summary>
        /// CancelPreAuth reuses VoidRequest, the same request type as Void.
        /// </summary>
        public TransactionResponse CancelPreAuth(VoidRequest voidRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.CancelPreAuth(voidRequest, pluginId);
        }

        public TransactionResponse FinalizePreAuth(FinalizePreAuthRequest finalizePreAuthRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.FinalizePreAuth(finalizePreAuthRequest, pluginId);
        }

        public TransactionResponse PreAuth(PurchaseRequest purchaseRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.PreAuth(purchaseRequest, pluginId);
        }

        public TransactionResponse UpdatePreAuth(PurchaseRequest purchaseRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.UpdatePreAuth(purchaseRequest, pluginId);
        }

        public Signature SignatureCapture(string displayText, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.SignatureCapture(displayText, pluginId);
        }

        public TransactionResponse GetTransaction(TransactionIdentification transactionIdentification, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetTransaction(transactionIdentification, pluginId);
        }

        public string GetRawTransaction(TransactionIdentification transactionIdentification, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetRawTransaction(transactionIdentification, pluginId);
        }

        public PayFeatureFlagDTO GetPayFeatureFlags(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetPayFeatureFlags(pluginId);
        }

        public TransactionResponse CreateToken(TokenRequest tokenRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.CreateToken(tokenRequest, pluginId);
        }

        /// <summary>
        /// The hub names carry a GiftCard prefix that the engine methods lack (Activate, AddValue,
        /// BalanceInquiry, CloseCard, Deactivate), so search for the bare names when tracing a
        /// call.
        /// </summary>
        public GiftCardResponse GiftCardActivate(GiftCardRequest giftCardRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Activate(giftCardRequest, pluginId);
        }

        public GiftCardResponse GiftCardAddValue(GiftCardRequest giftCardRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.AddValue(giftCardRequest, pluginId);
        }

        public GiftCardResponse GiftCardBalanceInquiry(GiftCardRequest giftCardRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.BalanceInquiry(giftCardRequest, pluginId);
        }

        public GiftCardResponse GiftCardCloseCard(GiftCardRequest giftCardRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.CloseCard(giftCardRequest, pluginId);
        }

        public GiftCardResponse GiftCardDeactivate(GiftCardRequest giftCardRequest, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.Deactivate(giftCardRequest, pluginId);
        }

        /// <summary>
        /// SignalR creates a new hub instance for each invocation, so this runs on every call. It
        /// gives the engine the current IHubContext, which, unlike the hub's Clients, can be used
        /// outside a hub method.
        /// </summary>
        public MelveDex(IHubContext<MelveDex> context)
        {
            EngineServiceController.Instance.UpdateHubClients(context);
        }

        /// <summary>
        /// Joins the caller to the group of every plugin registered at the time of the call.
        /// Plugins added later are covered only if this method, a per-plugin method or
        /// AddPaymentPlugin is called again from that connection.
        /// </summary>
        public void RegisterToAllEvents()
        {
            List<TerminalConnection> terminals = EngineServiceController.Instance.GetAllPaymentPlugins();
            foreach (var terminal in terminals)
                Groups.AddToGroupAsync(Context.ConnectionId, terminal.ID);
        }

        #region Settings

        public List<Setting> GetAllSettings(string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.GetAllSettings(pluginId);
        }

        /// <summary>
        /// UpdateSettingValue changes a single setting by key, with a value of any type, through
        /// the engine's UpdateValue; UpdateSettings sends a whole list. Both return the engine's
        /// bool.
        /// </summary>
        public bool UpdateSettingValue(SettingType key, object value, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.UpdateValue(key, value, pluginId);
        }
        
        public bool UpdateSettings(List<Setting> settings, string pluginId)
        {
            Groups.AddToGroupAsync(Context.ConnectionId, pluginId);
            return EngineServiceController.Instance.UpdateSettings(settings, pluginId);
        }

        #endregion
        
    }
}
