/*
 * Declares checks of plugin settings: validating them, and comparing them with a configuration to
 * tell whether they changed.
 */
using Adyen;
using MelveDex.Domain;

namespace MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces
{
    public interface ISettingValidationService
    {
        void ValidateSettings(ISettingsService settingsService);
        bool SettingsChanged(ISettingsService settingsService, Config config);
    }
}
