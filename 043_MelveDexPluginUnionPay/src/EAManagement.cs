using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.UnionPay
{
	/// <summary>
	/// The external accessory manager. Has EFT and Printer related methods.
	/// </summary>
	public class EAManagement : IEAManagement, IPrinter
	{
		/// <summary>
		/// Settings are stored under a key that includes the plugin id, so each instance keeps its
		/// own settings.
		/// </summary>
		private readonly ISettingsService _settingsService;
		private ConnectionStatus _connectionStatus;
		private PluginLogger _pluginLogger;

		/// <summary>
		/// The logger is created on first use, so logging works before SetLogService is called.
		/// </summary>
		internal PluginLogger PluginLogger
		{
			get
			{
				if (this._pluginLogger == null)
				{
					this._pluginLogger = new PluginLogger();
				}

				return this._pluginLogger;
			}
		}

		public event ConnectionStatusChanged ConnectionStatusChanged;

		/// <summary>
		/// Each call to the accessor builds a new settings store scoped to this id.
		/// </summary>
		public EAManagement(string id)
		{
			this._settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.UnionPay-{id}"));
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// Initializes the EFT connection
		/// </summary>
		/// <returns>A task that can be awaited</returns>
		public Task InitAsync()
		{
			this.PluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
			// Connected here means only that the install folder was found; the terminal itself is
			// not contacted.
			return Task.Run(() =>
			{
				if (DAL.CheckSetup(this.PluginLogger))
				{
					OnConnectionStatusChanged(ConnectionStatus.Active);
				}
				else
				{
					OnConnectionStatusChanged(ConnectionStatus.Inactive);
				}
			});
		}

		/// <summary>
		/// Terminates the EFT Connection
		/// </summary>
		/// <returns>A task that can be awaited</returns>
		public Task TerminateAsync()
		{
			this.PluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");
			// Nothing is released because no connection is held open; the status is left
			// unchanged.
			return Task.FromResult(0);
		}

		/// <summary>
		/// Gets an EFT interface to use to send and receive EFT messages
		/// </summary>
		/// <returns>An EFT interface</returns>
		public IEFT GetEFT()
		{
			this.PluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
			// Each call returns a new EFT object bound to this manager.
			return new EFT(this);
		}

		/// <summary>
		/// Gets the EFT connection status
		/// </summary>
		/// <returns>A task containing the connection status</returns>
		public async Task<ConnectionStatus> GetConnectionStatusAsync()
		{
			this.PluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");
			return await Task.Run(() => this._connectionStatus);
		}

		/// <summary>
		/// Gets the list of interfaces supported by the external accessory (such as OPOS, IO, Printer, CustomerDisplay, etc)
		/// </summary>
		/// <returns>A task containing the list of interfaces that this external accessory supports</returns>
		public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
		{
			this.PluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");
			return await InterfaceService.GetTypesAsync(this);
		}

		public ISettingsService GetSettingsService()
		{
			this.PluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
			return _settingsService;
		}

		public void SetLogService(ILogService logService)
		{
			this.PluginLogger.Log(LoggingLevel.TRACE, "SetLogService()");
			this.PluginLogger.SetLogService(logService);
		}

		/// <summary>
		/// Raises the event only on a real change, so repeated InitAsync calls with the same result
		/// fire no duplicate events.
		/// </summary>
		private void OnConnectionStatusChanged(ConnectionStatus status)
		{
			if (status != this._connectionStatus)
			{
				this.PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status.ToString());
				this._connectionStatus = status;
				ConnectionStatusChanged?.Invoke(status);
			}
		}

		public IPrinterService GetPrinterService()
		{
			// Each call returns a new printer service sharing this manager's logger.
			return new PrinterService(this.PluginLogger);
		}
	}
}
