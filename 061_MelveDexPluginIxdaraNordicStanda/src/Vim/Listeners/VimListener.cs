using System.Threading.Tasks;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Listeners;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Listeners
{
    /// <summary>
    /// Receives the terminal's connection to the VIM: it holds the terminal API once a terminal
    /// has connected, completes TCS for whoever waits for the link, and reports a broken link.
    /// </summary>
    class VimListener : ITerminalConnectListener, IVimListener
    {
        public TaskCompletionSource<bool> TCS { get; set; }

        /// <summary>
        /// The connected terminal's API; null until a terminal connects and after the link breaks.
        /// </summary>
        public IVimApi VimApi { get; private set; }

        private readonly PluginLogger _pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public VimListener(ConnectionStatusChanged connectionStatusChanged, PluginLogger pluginLogger)
        {
            this.ConnectionStatusChanged += connectionStatusChanged;
            _pluginLogger = pluginLogger;
        }

        public void OnTerminalConnected(IVimApi vimApi)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VimListener.OnTerminalConnected");
            VimApi = vimApi;
            TCS?.TrySetResult(true);
        }

        public void OnTerminalDisconnected(string terminalId)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VimListener.OnTerminalDisconnected: " + terminalId);
            VimApi = null;
            ConnectionStatusChanged?.Invoke(ConnectionStatus.Inactive);
        }

        /// <summary>
        /// Forgets the terminal API and releases anyone still waiting for a connection.
        /// </summary>
        public void CleanUp()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "VimListener.CleanUp");
            VimApi = null;
            TCS?.TrySetResult(false);
        }
    }
}
