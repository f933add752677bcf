using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
namespace MelveDex.Plugin.Nets.Standard.ComBridge
{

    /// <summary>
    /// Carries a plain text message from the bridge, such as display content or status text, to the
    /// host.
    /// </summary>
    public delegate void ComBridgeEventHandler(string message);
    public delegate void ComBridgeConnectEventHandler(ConnectionStatus connectionStatus);

    #region Combridge Events
    public class ComBridgeEvent
    {
        /// <summary>
		/// Occurs when an event has been raised from the ComBridge library.
		/// </summary>
		public event ComBridgeEventHandler ComBridgeEvents;
        /// <summary>
		/// Occurs when an event has been raised from the ComBridge library.
		/// </summary>
		public event ComBridgeConnectEventHandler ComBridgeConnectEvents;

        /// <summary>
        /// Logger
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="OnEventActivated">Called when ComBridge event is raised. Will be handled by the calling application.</param>
		/// <param name="OnConnectEventActivated">Called when ComBridge event is raised. Will be handled by the calling application.</param>
		/// <param name="pluginLogger">Logger object.</param>
		public ComBridgeEvent(ComBridgeEventHandler OnEventActivated, ComBridgeConnectEventHandler OnConnectEventActivated, PluginLogger pluginLogger)
        {
            // Handlers are attached once here; passing null adds nothing and the null-conditional
            // invoke below then skips raising.
            this.ComBridgeEvents += OnEventActivated;
            this.ComBridgeConnectEvents += OnConnectEventActivated;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
		/// Raises COMBridge event.
		/// </summary>
		/// <param name="message">The message.</param>
		public void OnComBridgeEventActivated(string message)
        {
            // Logs before invoking, so the message is recorded even if no handler is attached or a
            // handler throws.
            _pluginLogger.Log(LoggingLevel.INFO, string.Format("Event from the ComBridge library activated: message={0}", message));

            ComBridgeEvents?.Invoke(message);
        }

        /// <summary>
        /// Raises the connection status change to the host, logging it first in the same way as
        /// text events.
        /// </summary>
        public void OnComBridgeConnectEventActivated(ConnectionStatus connectionStatus)
        {
            _pluginLogger.Log(LoggingLevel.INFO, string.Format("Event from the ComBridge library activated: connectionStatus={0}", connectionStatus));

            ComBridgeConnectEvents?.Invoke(connectionStatus);
        }
    }
    #endregion

}
