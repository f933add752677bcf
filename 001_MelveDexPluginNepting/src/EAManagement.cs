/*
 * Acts as the plugin's entry point. The constructor builds one set of settings, key-value store,
 * logger, Nepting SDK wrappers, data-access layer and interaction service, and later calls reuse
 * that set. InitAsync reports Active and starts a background login, TerminateAsync reports
 * UnInitialised, and GetEFT hands out payment objects that share those services. Every status
 * report passes through OnConnectionStatusChanged, which stores the last status and raises the
 * change event only when the status differs.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;
using MelveDex.Plugin.Nepting.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;



namespace MelveDex.Plugin.Nepting
{
	public class EAManagement : IEAManagement
	{
		private readonly EAMService _eamService;
		private ConnectionStatus _connectionStatus;
		private readonly ISettingsService _settingsService;
		private readonly IPluginLogger _pluginLogger;
		private readonly IDal _dal;
		private readonly INeptingSDK _neptingSDK;
		private readonly INeptingConnectionManager _NeptingConnectionManager;
		private readonly INeptingMessageHandler _neptingMessageHandler;
		private readonly INeptingFieldMapper _neptingFieldMapper;

		private readonly IInteractionService _interactionService;
		private readonly IStoreService _storeService;
		private readonly IKeyValueStoreService _keyValueStoreService;

		/// <summary>
		/// Builds services in dependency order: the SDK takes the logger; the connection manager,
		/// message handler and field mapper take the SDK; the data-access layer takes those three;
		/// and the interaction service takes the data-access layer and the store. The settings name
		/// includes the id, while the key-value store name does not.
		/// </summary>
		public EAManagement(string id)
		{
			_settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.Nepting-{id}"));
			_keyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.Nepting");
			_storeService = new StoreService(_keyValueStoreService);
			_pluginLogger = new PluginLogger();
			_neptingSDK = new NeptingSDK(_pluginLogger);
			_NeptingConnectionManager = new NeptingConnectionManager(_pluginLogger, _neptingSDK);
			_neptingMessageHandler = new NeptingMessageHandler(_pluginLogger, _neptingSDK, _settingsService);
			_neptingFieldMapper = new NeptingFieldMapper(_pluginLogger, _neptingSDK);
			_dal = new Dal(_settingsService, _pluginLogger, _NeptingConnectionManager, _neptingMessageHandler, _neptingFieldMapper);
			_eamService = new EAMService(_dal);
			_NeptingConnectionManager = new NeptingConnectionManager(_pluginLogger, _neptingSDK);
			_interactionService = new InteractionService(_dal, _storeService, _pluginLogger);
		}

		public event ConnectionStatusChanged ConnectionStatusChanged;

		public Task InitAsync()
		{
			_pluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
			_pluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.Nepting");
			try
			{
				OnConnectionStatusChanged(ConnectionStatus.Active);
				// Not awaited: login runs in the background and InitAsync returns at once, so the
				// status stays Active until something else changes it.
				LoginAsync();
				return Task.CompletedTask;
			}
			catch (Exception ex)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "Error in init: " + ex);
				return Task.CompletedTask;
			}
		}

		/// <summary>
		/// Each run creates its own request and response handlers and login service, and passes
		/// true as the login's last argument, where the EFT token checks pass false.
		/// EngineException propagates unchanged; anything else is logged and rethrown as an
		/// EFTException with code Unknown.
		/// </summary>
		public async void LoginAsync()
		{

			try
			{
				IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
				IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
				ILoginService _loginService = new LoginService(_storeService, _dal, _pluginLogger, _interactionService);

				_pluginLogger.Log(LoggingLevel.DEBUG, "Proceed to call ValidateTokenAsync");

				await _loginService.LoginAsync(requestHandler, responseHandler,true);

			}
			catch (EngineException)
			{
				throw;

			}
			catch (Exception ex)
			{
				// log error message inside exception log
				_pluginLogger.Log(LoggingLevel.ERROR, "Could not complete the purchase" + ex);
				throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not create Token", ex);
			}
		}

		public event PairingEventHandler PairingCodeCreated;

#pragma warning disable 67

		/// <summary>
		/// If a change-event handler throws, the stored status is already UnInitialised, so the
		/// second call in the catch raises nothing and the error is only logged.
		/// </summary>
		public Task TerminateAsync()
		{
			_pluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");
			try
			{
				OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
				return Task.CompletedTask;
			}
			catch (Exception ex)
			{
				OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
				_pluginLogger.Log(LoggingLevel.ERROR, "Error in terminate: " + ex);
				return Task.CompletedTask;
			}
		}

		/// <summary>
		/// Each call returns a new EFT with its own EFTService, built over this instance's shared
		/// data-access layer, settings, store and interaction service.
		/// </summary>
		public IEFT GetEFT()
		{
			_pluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
			return new EFT(_dal, _settingsService, _pluginLogger, _storeService, _interactionService);
		}

		/// <summary>
		/// Always reports Active and raises the change event with that status.
		/// </summary>
		public Task<ConnectionStatus> GetConnectionStatusAsync()
		{
			_pluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
			try
			{
				OnConnectionStatusChanged(ConnectionStatus.Active);
				// Task.Run completes the task with Active on the thread pool. The event fires only
				// when Active follows another status, for example on the first call after
				// TerminateAsync.
				return Task.Run(() => ConnectionStatus.Active);
			}
			catch (Exception ex)
			{
				_pluginLogger.Log(LoggingLevel.WARNING, "GetConnectionStatusAsync() failed: " + ex);
				OnConnectionStatusChanged(ConnectionStatus.Undefined);
				return Task.Run(() => ConnectionStatus.Undefined);
			}
		}

		public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
		{
			_pluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");
			return await InterfaceService.GetTypesAsync(this);
		}

		public ISettingsService GetSettingsService()
		{
			_pluginLogger.Log(LoggingLevel.INFO, "GetSettings()");
			return _settingsService;
		}

		public void SetLogService(ILogService logService)
		{
			_pluginLogger.Log(LoggingLevel.INFO, "SetLogService()");
			_pluginLogger.SetLogService(logService);
		}

		/// <summary>
		/// The stored status starts at the enum's default and is written before the event is
		/// invoked, so a repeat call with the same status from inside a handler does nothing.
		/// Example: InitAsync raises Active once, a later GetConnectionStatusAsync raises nothing,
		/// and TerminateAsync then raises UnInitialised.
		/// </summary>
		public void OnConnectionStatusChanged(ConnectionStatus status)
		{
			if (status != _connectionStatus)
			{
				_pluginLogger.Log(LoggingLevel.TRACE, "Connection status changed to: " + status.ToString());
				_connectionStatus = status;
				ConnectionStatusChanged?.Invoke(status);
			}
		}
	}
}
