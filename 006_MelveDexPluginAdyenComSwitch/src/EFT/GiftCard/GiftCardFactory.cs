/*
 * Builds a ready-to-use GiftCardService together with its chain of helpers for request building,
 * receipt parsing, error handling, enum parsing and response building. It passes the settings,
 * logger, data-access and setting-validation objects given to the constructor on to those helpers.
 * Each CreateGiftCard call makes a new set of helpers, so two returned services share none of
 * them.
 */
using MelveDex.Domain;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard
{
    internal class GiftCardFactory
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDAL _dal;
        private readonly ISettingValidationService _settingValidationService;

        public GiftCardFactory(ISettingsService settingsService, IPluginLogger pluginLogger, IDAL dal, ISettingValidationService settingValidationService)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            _dal = dal;
            _settingValidationService = settingValidationService;
        }

        public GiftCardService CreateGiftCard()
        {
            // This one BaseRequestService instance feeds both the gift card request service and
            // the error service, so request defaults and error handling work from the same base
            // object.
            var baseRequestService = new BaseRequestService(_settingsService, _pluginLogger);
            var giftCardRequestService = new GiftCardRequestService(baseRequestService);
            var receiptParsingService = new ReceiptParsingService(_pluginLogger, _settingsService);
            var errorService = new ErrorService(baseRequestService, _pluginLogger);
            var enumParsingService = new EnumParsingService(_pluginLogger);
            var giftCardResponseService = new GiftCardResponseService(_settingsService, _pluginLogger, receiptParsingService, errorService, enumParsingService);

            return new GiftCardService(giftCardRequestService, giftCardResponseService, _pluginLogger, _dal, _settingValidationService, _settingsService);
        }
    }
}
