/*
 * Derives the terminal base URL, resource path and Authorization value from settings, reading them
 * once at construction.
 */
namespace MelveDex.Plugin.DNA.Requests
{
    using Newtonsoft.Json;

	internal class Transaction
	{
		private readonly string _ip;
		private readonly int _port;
		private readonly string _tid;
		private readonly string _authorization;
		private readonly string _disablePrinting;
		/// <summary>
		/// Shared path prefix; Poll appends the query string.
		/// </summary>
		private readonly string _url = "/POSitiveWebLink/1.1.0/rest/transaction?";

		public Transaction(Domain.ISettingsService settingsService)
		{
			_ip = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.IPAddress);
			_port = settingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.MainPort);
			_tid = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.SerialNumber);
			_authorization = settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.ApiToken);
			_disablePrinting = settingsService.GetValueBool(Domain.ExternalAccessoryManagement.SettingType.DisablePrinting).ToString();
		}

		public string Client => "https://" + _ip + ":" + _port;

		public string Poll(string uti)
		{
			// Without a uti the result is ...?tid=T&disablePrinting=False, since bool.ToString
			// gives True or False. With uti U it is ...?tid=T&uti=U, and disablePrinting is
			// dropped.
			return string.IsNullOrEmpty(uti) ? (_url + "tid=" + _tid + "&disablePrinting=" + _disablePrinting) : (_url + "tid=" + _tid + "&uti=" + uti);
		}

		public string Authorization => _authorization;
	}
}
