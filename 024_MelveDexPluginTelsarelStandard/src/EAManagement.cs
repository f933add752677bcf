/*
 * Plugin object for the Telsarel device. It owns a settings service, a key-value store and a
 * lazily created logger, and tracks one connection status. The settings service and the store are
 * named from the id passed in. InitAsync and TerminateAsync only switch that status to Active or
 * Inactive, and the tasks they return do no device work. GetEFT hands this instance to a new EFT,
 * and ResponseHandler reuses its logger through PluginLogger.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Telsarel.Standard
{
	public class EAManagement:IEAManagement
	{
		#region Public Vars

		/// <summary>
		/// Raised only from OnConnectionStatusChanged, and only when the new status differs from
		/// the stored one.
		/// </summary>
		public event ConnectionStatusChanged ConnectionStatusChanged;

		#endregion

		#region Private Vars

		private MelveDex.Domain.ExternalAccessoryManagement.ConnectionStatus connectionStatus;
		private readonly ISettingsService settingsService;
		public KeyValueStoreService Store;
		private PluginLogger _pluginLogger;
		#endregion
		
		/// <summary>
		/// Created on first use, so SetLogService and every later log call act on the same logger
		/// instance.
		/// </summary>
		internal PluginLogger PluginLogger
		{
			get
			{
				if (_pluginLogger == null)
				{
					_pluginLogger = new PluginLogger();
				}

				return _pluginLogger;

			}
		}
		
		/// <summary>
		/// The id is appended with no separator: id "2" names both the settings and the store
		/// "MelveDex.Plugin.Telsarel2".
		/// </summary>
		public EAManagement(string id)
		{
			settingsService =
				Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Telsarel" + id));
			Store = new KeyValueStoreService("MelveDex.Plugin.Telsarel" + id);
		}

		#region Public Methods

		public Task InitAsync()
		{
			PluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
			PluginLogger.Log(LoggingLevel.TRACE, "Plugin: Telsarel");
			try
			{
				// The status changes synchronously here, before the returned task is created.
				OnConnectionStatusChanged(ConnectionStatus.Active);
				return Task.Run(() =>
				{
					return 0;
				});
			}
			catch (Exception err)
			{
				PluginLogger.Log(LoggingLevel.WARNING, $"Something failed in Init: {err.Message}");
				throw;
			}
		}

		public Task TerminateAsync()
		{
			PluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");
			try
			{
				OnConnectionStatusChanged(ConnectionStatus.Inactive);

				return Task.Run(() =>
				{
					return 0;
				});
			}
			catch (Exception err)
			{
				// A status that is already Inactive raises no event, so this call only has an
				// effect if the exception came before Inactive was stored.
				OnConnectionStatusChanged(ConnectionStatus.Inactive); 
				PluginLogger.Log(LoggingLevel.WARNING, $"Something failed in Terminate: {err.Message}");
				throw;
			} 
		}
		
		public IEFT GetEFT()
		{
			PluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
			return new EFT(this);
		}

		public Task<ConnectionStatus> GetConnectionStatusAsync()
		{
			PluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");
			PluginLogger.Log(LoggingLevel.DEBUG, "ConnectionStatus: " + connectionStatus.ToString());
			// The field is read when the task runs, not when this method is called.
			return Task.Run(() => {
				return connectionStatus;
			});
		}

		public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
		{
			PluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");
			return await InterfaceService.GetTypesAsync(this);
		}

		public async Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
		{
			PluginLogger.Log(LoggingLevel.TRACE, "GetPropertiesAsync()");
			// Always an empty dictionary.
			return await Task.Run(() => {
				return new Dictionary<EAMProperties, string>();
			});
		}

		public ISettingsService GetSettingsService()
		{
			PluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
			return settingsService;
		}
		
		public void SetLogService(ILogService logService)
		{
			PluginLogger.Log(LoggingLevel.TRACE, "SetLogService()");
			PluginLogger.SetLogService(logService);
		}

        #endregion

        #region Private Methods

        /// <summary>
        /// Stores the new status before invoking handlers, so a handler that queries the status
        /// sees the new value; an equal status is ignored.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != connectionStatus)
            {
				PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status.ToString());
                connectionStatus = status;
                this.ConnectionStatusChanged?.Invoke(status);
            }
        }
        #endregion
    }
}
