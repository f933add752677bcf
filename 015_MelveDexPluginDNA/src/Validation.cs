namespace MelveDex.Plugin.DNA
{
	using Core;
	using Domain;
	using Domain.EFT;
	using Domain.ExternalAccessoryManagement;


	internal class Validation : IValidation
	{
		public void CheckSettings(ISettingsService ss, IPluginLogger pluginLogger)
		{
			var serialnumber = ss.GetValueString(SettingType.POSGlobalId);
			var IPAddress = ss.GetValueString(SettingType.DNAIP);

			if (string.IsNullOrEmpty(serialnumber))
			{
				pluginLogger.Log(LoggingLevel.Error, "Serial number is empty");
				throw new EAException(EAException.EAErrorCode.PluginConfig, "Serial number is empty, please check your settings");
			}
			if (string.IsNullOrEmpty(IPAddress))
			{
				pluginLogger.Log(LoggingLevel.Error, "IP address is empty");
				throw new EAException(EAException.EAErrorCode.PluginConfig, "IP address is empty, please check your settings");
			}
		}


		public void ValidateAmount(AmountBreakdown amountBreakdown)
		{
			AmountService.ValidateAmountNotNegative(ParamName.Amount, amountBreakdown.TotalAmount);
			AmountService.ValidateAmountExceedingUIntValue(ParamName.Amount, amountBreakdown.TotalAmount);

			AmountService.ValidateAmountNotNegative(ParamName.TipAmount, amountBreakdown.TipAmount);
			AmountService.ValidateAmountExceedingUIntValue(ParamName.TipAmount, amountBreakdown.TipAmount);

			AmountService.ValidateAmountNotNegative(ParamName.CashAmount, amountBreakdown.CashbackAmount);
			AmountService.ValidateAmountExceedingUIntValue(ParamName.CashAmount, amountBreakdown.CashbackAmount);
		}


	}
}
