/*
 * Builds each request, response, pre-auth, report and webhook service once from the accessory
 * manager's settings service and logger, then forwards every payment, pre-auth and report call to
 * them without adding logging or checks of its own. Progress from the four services built here,
 * and from each token service built on demand, goes through PublishProgressUpdate into the one
 * ProgressUpdate event. Gift card and token services are created anew on every Get call, not
 * cached. The feature flags are constants, except cashback from the POS, which follows the
 * EnableCashback setting each time it is read.
 */
using System.Threading.Tasks;
using MelveDex.Domain;
using CheckoutResponse = MelveDex.Domain.ECOM.CheckoutResponse;
using IWebhookReceiver = MelveDex.Domain.ECOM.IWebhookReceiver;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch.EFT;
using MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard;
using MelveDex.Plugin.AdyenCom.Switch.EFT.PreAuth;
using MelveDex.Plugin.AdyenCom.Switch.EFT.Report;
using MelveDex.Plugin.AdyenCom.Switch.EFT.Token;
using MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;

namespace MelveDex.Plugin.AdyenCom.Switch
{
    /// <summary>
    /// The EFT front shared by the cloud and local plug-ins: it wires the services for one
    /// connection and forwards each Domain interface to them. The services that wait for a
    /// webhook and the receiver that completes the wait share one task service.
    /// </summary>
    public class EFTSwitch : IEFT, IPayFeatureFlag, IPED, ICancel, IUpdatePreAuth, ICancelPreAuth, IGiftCard, IReport, IToken, ITokenSubscription, IWebhookReceiver
    {
        private readonly IEAManagement _eaManagement;
        private readonly DAL.IDAL _dal;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingValidationService _settingValidationService;
        private readonly ISettingsService _settingsService;
        private readonly EFTService _eftService;
        private readonly PreAuthService _preAuthService;
        private readonly IReportService _reportService;
        private readonly IWebhookReceiverService _webhookReceiverService;

        public event EFTProgressUpdate ProgressUpdate;

        public EFTSwitch(IEAManagement eaManagement, DAL.IDAL dal, IPluginLogger pluginLogger, ISettingValidationService settingValidationService)
        {
            _eaManagement = eaManagement;
            _dal = dal;
            _pluginLogger = pluginLogger;
            _settingValidationService = settingValidationService;
            // Taken from the manager rather than passed in, so the flags, the gift card and token
            // services and every service below read the same settings object; a null eaManagement
            // throws here.
            _settingsService = eaManagement.GetSettingsService();

            // eftResponseService is created once and handed to both EFTService and
            // PreAuthResponseService, so sales and pre-auths parse replies the same way.
            var factory = new EFTServiceFactory(_settingsService, pluginLogger);
            var eftResponseService = factory.CreateEFTResponseService();
            var baseRequestService = new BaseRequestService(_settingsService, pluginLogger);
            var validationService = new ValidationService(pluginLogger, _settingsService);
            // This single instance goes to EFTService, PreAuthService and WebhookReceiverService;
            // the wait a service starts and the webhook that ends it meet only because they hold
            // this same object.
            var taskService = new TaskService(pluginLogger, _settingsService);

            _eftService = new EFTService(pluginLogger, dal, factory.CreateEFTRequestService(), eftResponseService,
                new TokenEFTService(pluginLogger, dal, _settingsService), taskService, _settingsService, validationService);
            _preAuthService = new PreAuthService(pluginLogger, dal,
                new PreAuthRequestService(pluginLogger, _settingsService, baseRequestService),
                new PreAuthResponseService(eftResponseService), taskService, validationService);
            _reportService = new ReportService(pluginLogger, dal,
                new ReportRequestService(_settingsService, baseRequestService),
                new ReportResponseService(_settingsService, pluginLogger, new BaseResponseService(pluginLogger)));
            // Kept in a local of the concrete type so its ProgressUpdate can be subscribed below;
            // the field is typed by the interface.
            var webhookReceiverService = new WebhookReceiverService(pluginLogger, new WebhookResponseService(pluginLogger, _settingsService), taskService);
            _webhookReceiverService = webhookReceiverService;

            // No handler is ever removed; the services live exactly as long as this switch, so
            // subscribers see one merged stream of progress texts.
            _eftService.ProgressUpdate += PublishProgressUpdate;
            _preAuthService.ProgressUpdate += PublishProgressUpdate;
            _reportService.ProgressUpdate += PublishProgressUpdate;
            webhookReceiverService.ProgressUpdate += PublishProgressUpdate;
        }

        #region IPayFeatureFlag

        /// <summary>
        /// Read on every access, so a change to EnableCashback takes effect without building a new
        /// switch.
        /// </summary>
        public bool IsCashbackFromPOS => _settingsService.GetValueBool(SettingType.EnableCashback);
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => true;
        public bool IsTipOnTerminal => true;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => true;
        public bool IsTokenInResponse => true;
        /// <summary>
        /// The only overridable flag: a derived plug-in can report itself as a token EFT while the
        /// rest stay fixed.
        /// </summary>
        public virtual bool IsTokenEFT => false;
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsVoidAny => false;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => true;
        public bool IsInstallmentFromPED => false;

        #endregion

        #region IPED, ICancel

        public Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest) => _eftService.PurchaseAsync(purchaseRequest);

        public Task<TransactionResponse> RefundAsync(RefundRequest refundRequest) => _eftService.RefundAsync(refundRequest);

        public Task<TransactionResponse> VoidAsync(VoidRequest voidRequest) => _eftService.VoidAsync(voidRequest);

        public Task<TransactionResponse> GetLastTransactionAsync() => _eftService.GetLastTransactionAsync();

        public Task<string> GetLastRawTransactionDataAsync() => _eftService.GetLastRawTransactionDataAsync();

        public Task CancelAsync() => _eftService.CancelAsync();

        #endregion

        #region IPreAuth, IUpdatePreAuth, ICancelPreAuth

        public Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest) => _preAuthService.PreAuthAsync(purchaseRequest);

        public Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest) => _preAuthService.FinalizePreAuthAsync(finalizePreAuthRequest);

        public Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest) => _preAuthService.UpdatePreAuthAsync(purchaseRequest);

        public Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest) => _preAuthService.CancelPreAuthAsync(voidRequest);

        #endregion

        #region IGiftCard, IReport, IToken, ITokenSubscription

        /// <summary>
        /// A new factory and gift card service on every call; a caller that keeps the returned
        /// service keeps the settings validation service it was given.
        /// </summary>
        public IGiftCardService GetGiftCardService() => new GiftCardFactory(_settingsService, _pluginLogger, _dal, _settingValidationService).CreateGiftCard();

        /// <summary>
        /// Always sends an empty ReportRequest; callers cannot pass report parameters through this
        /// interface.
        /// </summary>
        public Task<ReportResponse> XReportAsync() => _reportService.XReportAsync(new ReportRequest());

        public Task<ReportResponse> ZReportAsync() => _reportService.ZReportAsync(new ReportRequest());

        /// <summary>
        /// Given PublishProgressUpdate so the token service's progress reaches the same
        /// ProgressUpdate subscribers as the sale services.
        /// </summary>
        public ITokenService GetTokenService() => new TokenSubscriptionEFT(PublishProgressUpdate, _pluginLogger, _dal, _settingsService, _settingValidationService);

        /// <summary>
        /// Builds a throwaway token service for this one call; the cast throws InvalidCastException
        /// if the returned object does not implement ITokenSubscription.
        /// </summary>
        public Task<TransactionResponse> GetTokenForSubscriptionAsync(BaseRequest baseRequest) => ((ITokenSubscription)GetTokenService()).GetTokenForSubscriptionAsync(baseRequest);

        #endregion

        #region IWebhookReceiver

        /// <summary>
        /// A webhook posted to the service: terminal display events are relayed as progress, and
        /// notifications complete the pending referenced refund, void or pre-auth modification.
        /// </summary>
        public Task ResponseRecievedAsync(CheckoutResponse response)
        {
            // Handled synchronously; since the method is not async, an exception from the handler
            // is thrown straight to the caller instead of faulting the returned task.
            _webhookReceiverService.HandleWebhookReceived(response);
            return Task.CompletedTask;
        }

        #endregion

        private void PublishProgressUpdate(string message)
        {
            // With no subscriber the message is simply dropped.
            ProgressUpdate?.Invoke(message);
        }
    }
}
