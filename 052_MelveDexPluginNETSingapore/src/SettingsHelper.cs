using System;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.NETSingapore
{
	static class SettingsHelper
    {
		/// <summary>
		/// Checks if communication is Serial
		/// </summary>
		/// <param name="settingsService">The ISettingService instance.</param>
		/// <returns>True if communication is Serial, else, false.</returns>
		internal static bool IsSerialCommunication(ISettingsService settingsService)
        {
            // Any value other than RS232, in any case, selects TCP; a null setting throws.
            return settingsService.GetValueString(SettingType.Connection).ToUpper() == "RS232";
        }	
    }
}
