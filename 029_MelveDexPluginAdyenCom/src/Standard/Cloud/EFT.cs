/*
 * Cloud EFT variant that takes all payment behaviour from EFTSwitch, passing its dependencies
 * through, and only marks itself as a token EFT.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;

namespace MelveDex.Plugin.AdyenCom.Standard.Cloud
{
    public class EFT : EFTSwitch, IEFT, IPayFeatureFlag
    {
        public EFT(IEAManagement eaManagement, IDAL dal, IPluginLogger pluginLogger,
            ISettingValidationService settingValidationServices)
            : base(eaManagement, dal, pluginLogger, settingValidationServices)
        {
        }

        public override bool IsTokenEFT => true;
    }
}
