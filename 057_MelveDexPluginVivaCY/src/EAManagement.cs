/*
 * Acts as the plugin's management object, owning the settings service, the COM.DAL link, the local
 * store and a shared logger. InitAsync connects through the DAL, reports Active and closes the
 * connection again, while TerminateAsync closes it and reports UnInitialised. Every status report
 * passes through OnConnectionStatusChanged, which stores the new status and raises
 * ConnectionStatusChanged only when it differs from the stored one. GetEFT gives each caller a new
 * EFT instance bound to this object.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.VivaCY
{
  public class EAManagement : IEAManagement
  {
    public LocalStore LocalStore;
    internal COM.DAL DAL;
    /// <summary>
    /// Starts at the enum's default value; OnConnectionStatusChanged compares against it, so a
    /// repeated status raises no event.
    /// </summary>
    private ConnectionStatus _connectionStatus;
    private ISettingsService _settingsService;
    private PluginLogger _pluginLogger;
    /// <summary>
    /// Created on first access, and every method logs through this property, so all of them share
    /// the instance that SetLogService configures.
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

    public event ConnectionStatusChanged ConnectionStatusChanged;

    public EAManagement(string id)
    {
      string settingsFolderName = "MelveDex.Plugin.VivaCY-" + id;
      _settingsService = Settings.CreateSettings(new Core.SettingsService(" MelveDex.Plugin.VivaCY-" + id));
      this.DAL = new COM.DAL(this);
      this.LocalStore = new LocalStore(settingsFolderName);
    }

    public async Task InitAsync()
    {
      PluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
      PluginLogger.Log(LoggingLevel.TRACE, "Plugin: MelveDex.Plugin.VivaCY");
      try
      {
        await DAL.ConnectAsync();
        // Active is reported as soon as ConnectAsync succeeds, before closing. If ConnectAsync
        // throws, the error is only logged and the stored status is left unchanged.
        OnConnectionStatusChanged(ConnectionStatus.Active);
        await DAL.CloseAsync();
      }
      catch (Exception ex)
      {
        PluginLogger.Log(LoggingLevel.ERROR, "Something failed in Init: " + ex.ToString());
      }
    }

    public async Task TerminateAsync()
    {
      PluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");
      
      try
      {
        await DAL.CloseAsync();
        OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
      }
      catch (Exception ex)
      {
        // Termination reports UnInitialised whether or not CloseAsync succeeded.
        OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
        PluginLogger.Log(LoggingLevel.ERROR, "Something failed in Terminate: " + ex.ToString());
      }
    }

    public IEFT GetEFT()
    {
      PluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
      // Each call builds a new EFT that receives this instance.
      return new EFT(this);
    }

    public Task<ConnectionStatus> GetConnectionStatusAsync()
    {
      PluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");
      try
      {
        // Reports Active without contacting the DAL, so this result does not reflect a real
        // connection check.
        OnConnectionStatusChanged(ConnectionStatus.Active);
        return Task.Run(() => { return ConnectionStatus.Active; });
      }
      catch (Exception ex)
      {
        PluginLogger.Log(LoggingLevel.ERROR, "GetConnectionStatusAsync() failed: " + ex.ToString());
        OnConnectionStatusChanged(ConnectionStatus.Undefined);
        return Task.Run(() => { return ConnectionStatus.Undefined; });
      }
    }

    public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
    {
      PluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");
      return await Core.InterfaceService.GetTypesAsync(this);
    }

    public ISettingsService GetSettingsService()
    {
      PluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
      return _settingsService;
    }

    public void SetLogService(ILogService logService)
    {
      PluginLogger.Log(LoggingLevel.TRACE, "SetLogService()");
      PluginLogger.SetLogService(logService);
    }

    public void OnConnectionStatusChanged(ConnectionStatus status)
    {
      // Calling twice with Active, for example, logs and raises the event only the first time.
      if (status != _connectionStatus)
      {
        PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status.ToString());
        _connectionStatus = status;
        ConnectionStatusChanged?.Invoke(status);
      }
    }
  }
}
