/*
 * Guards that run before any terminal request. CheckSettings throws EAException with
 * MissingInformation when the serial number or IP address is empty, checking the serial number
 * first. ValidateAmount passes total, tip and cashback through AmountService's negative and range
 * checks.
 */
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
			// Called by both CreateRestClient and CreateRestRequest, so each request rereads
			// current settings.
			var serialnumber = ss.GetValueString(SettingType.SerialNumber);
			var IPAddress = ss.GetValueString(SettingType.IPAddress);

			if (string.IsNullOrEmpty(serialnumber))
			{
				pluginLogger.Log(LoggingLevel.ERROR, "Serial number is empty");
				throw new EAException(EAException.EAErrorCode.MissingInformation, "Serial number is empty, please check your settings");
			}
			if (string.IsNullOrEmpty(IPAddress))
			{
				pluginLogger.Log(LoggingLevel.ERROR, "IP address is empty");
				throw new EAException(EAException.EAErrorCode.MissingInformation, "IP address is empty, please check your settings");
			}
		}


		/// <summary>
		/// Called by CreatePurchaseRequest and CreateRefundRequest before amounts are scaled to
		/// minor units.
		/// </summary>
		public void ValidateAmount(AmountBreakdown amountBreakdown)
		{
			AmountService.ValidateAmountNotNegative(ParamName.TotalAmount, amountBreakdown.TotalAmount);
			AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, amountBreakdown.TotalAmount);

			AmountService.ValidateAmountNotNegative(ParamName.TipAmount, amountBreakdown.TipAmount);
			AmountService.ValidateAmountExceedingUIntValue(ParamName.TipAmount, amountBreakdown.TipAmount);

			AmountService.ValidateAmountNotNegative(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
			AmountService.ValidateAmountExceedingUIntValue(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
		}


	}
}
