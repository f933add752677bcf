/*
 * Validation contract for plugin settings, with a logger passed in, and for an AmountBreakdown.
 */
namespace MelveDex.Plugin.DNA
{
    using Domain;
    using Domain.EFT;

    internal interface IValidation
    {
        void CheckSettings(ISettingsService ss, IPluginLogger pluginLogger);

        void ValidateAmount(AmountBreakdown amountBreakdown);
    }
}
