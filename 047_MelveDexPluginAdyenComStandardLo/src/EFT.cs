/*
 * Exposes the inherited EFTSwitch payment behaviour for the local connection and changes only
 * IsTokenEFT, which is always false here. All work goes through the DAL and validation service
 * that EAManagement.GetEFT passes in.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;

namespace MelveDex.Plugin.AdyenCom.Standard.Local
{
    public class EFT : EFTSwitch, IEFT, IPayFeatureFlag
    {
        public override bool IsTokenEFT => false;

        public EFT(IEAManagement eaManagement, IDAL dal, IPluginLogger pluginLogger, ISettingValidationService settingValidationService) 
            : base (eaManagement, dal, pluginLogger, settingValidationService)
        {
        }
    }
}
