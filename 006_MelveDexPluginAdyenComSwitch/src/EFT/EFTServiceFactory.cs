/*
 * Assembles the request and response services, with their helper objects, from the shared settings
 * service and logger. Each Create call builds new instances and caches nothing. The
 * BaseRequestService that ErrorService uses on the response side is a separate object from the one
 * on the request side.
 */
using MelveDex.Domain;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard;
using MelveDex.Plugin.AdyenCom.Switch.EFT.Tips;
using MelveDex.Plugin.AdyenCom.Switch.EFT.Token;
using MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver;
using MelveDex.Plugin.AdyenCom.Switch.Services;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT;
internal class EFTServiceFactory
{
    private readonly ISettingsService _settingsService;
    private readonly IPluginLogger _pluginLogger;

    public EFTServiceFactory(ISettingsService settingsService, IPluginLogger pluginLogger)
    {
        _settingsService = settingsService;
        _pluginLogger = pluginLogger;
   }

    public EFTResponseService CreateEFTResponseService()
    {
        EnumParsingService enumParsingService = new EnumParsingService(_pluginLogger);
        ReceiptParsingService receiptParsingService = new ReceiptParsingService(_pluginLogger, _settingsService); 
        BaseResponseService baseResponseService = new BaseResponseService(_pluginLogger);
        // ErrorService depends on a request builder, so the response side builds its own
        // BaseRequestService.
        BaseRequestService baseRequestService = new BaseRequestService(_settingsService, _pluginLogger);
        ErrorService errorService = new ErrorService(baseRequestService, _pluginLogger);

        return new EFTResponseService(_pluginLogger, enumParsingService, receiptParsingService, baseResponseService, errorService);
    }

    public EftRequestService CreateEFTRequestService()
    {
        BaseRequestService baseRequestService = new BaseRequestService(_settingsService, _pluginLogger);
        // Gift card requests build on the same BaseRequestService instance that EftRequestService
        // receives.
        GiftCardRequestService giftCardRequestService = new GiftCardRequestService(baseRequestService);
        TipService tipService = new TipService(_pluginLogger, _settingsService);
        
        return new EftRequestService(_pluginLogger, _settingsService, baseRequestService, giftCardRequestService, tipService);
    }
             
}
