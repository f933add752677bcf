/*
 * Manages the TCP link on which the POS listens for requests coming from the PED. The constructor
 * builds an LsTcpListener from the secondary IP address, secondary port and timeout settings, and
 * attaches the caller's message handler to it. ConnectToServer connects on a background thread and
 * reports a failed connection to the data-access layer. SendToServer writes responses through the
 * same listener. DisconnectFromServer disconnects and clears the listener that connect and send
 * depend on, so it ends the use of an instance.
 */
using System;
using System.Dynamic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RenbeNor.Contracts;
using MelveDex.Plugin.RenbeNor.DataAccessLayer;
using MelveDex.Plugin.RenbeNor.PluginLogger;

namespace MelveDex.Plugin.RenbeNor.Services;

internal class CommunicationService
{
    private readonly IPluginLogger _pluginLogger;
    private readonly ISettingsService _settingsService;
    private readonly IDal _dal;

    private LsTcpListener _listener;
    private Thread _connectToServerThread;

    /// <summary>
    /// Reports false once the listener has been cleared, so it can be read after
    /// DisconnectFromServer.
    /// </summary>
    public bool IsConnected => _listener?.IsConnected ?? false;

    public CommunicationService(IPluginLogger pluginLogger, ISettingsService settingsService, IDal dal, EventHandler<TcpMessageHandlerEventArgs> handler)
    {
        _pluginLogger = pluginLogger;
        _settingsService = settingsService;
        // GetTcpListener throws ArgumentException for an unparseable address, so construction
        // fails before the handler is attached.
        _listener = GetTcpListener();
        _listener.MessageReceived += handler;

        _dal = dal;
    }
    
    public void ConnectToServer()
    {
        // Captured in a local so the thread keeps using this listener even after
        // DisconnectFromServer sets the field to null.
        var listener = _listener;
        // The async lambda runs on the new thread only until its first incomplete await, and the
        // rest runs as a continuation elsewhere. Join in DisconnectFromServer therefore waits only
        // for that first part. IsBackground keeps the thread from holding the process open.
        _connectToServerThread = new Thread(async () =>
        {
            var (connected, exception) = await listener.ConnectToServer();
            // A failed connection is handed to the data-access layer together with the exception
            // returned by the listener.
            if (!connected) _dal.ErrorCommunicatingWithMessageServer(exception);    
        }) { IsBackground = true };
        _connectToServerThread.Start();
    }
    
    public void DisconnectFromServer()
    {
        // Disconnects first so the pending connect ends, then clears the field and waits for the
        // thread.
        _listener?.DisconnectFromServer();

        _listener = null;
        _connectToServerThread?.Join();
        _connectToServerThread = null;
    }

    public void SendToServer(DeviceResponse response)
    {
         _listener.Send(response);
    }
    
    private LsTcpListener GetTcpListener()
    {
        var ipAddressString = _settingsService.GetValueString(SettingType.AdditionalIpAddress);
        // Only a literal IP address parses; a host name such as "pedhost" fails, is logged and
        // raises ArgumentException.
        if (!IPAddress.TryParse(ipAddressString, out var ipAddress))
        {
            var error = $"Secondary IP address is not in the correct format. {ipAddressString} is not supported";
            _pluginLogger.Log(LoggingLevel.ERROR, error);
            throw new ArgumentException(error);
        }

        var port = _settingsService.GetValueInt(SettingType.SecondaryPort);
        // The value is passed to the listener unconverted; the setting describes it as seconds.
        var timeout = _settingsService.GetValueInt(SettingType.TimeoutValue);
        return new LsTcpListener(ipAddress, port, timeout, _pluginLogger);
    }
}
