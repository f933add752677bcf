/*
 * Turns the result of a terminal logout into a bool on TCS, and on success reports
 * ConnectionStatus.UnInitialised to the handler given to the constructor. TCS must be assigned
 * before logout starts.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Listeners
{
    class LogoutResultListener : ILogoutResultListener
    {
        public TaskCompletionSource<bool> TCS { get; set; }
        private readonly PluginLogger _pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;
        public LogoutResultListener(ConnectionStatusChanged connectionStatusChanged, PluginLogger pluginLogger)
        {
            this.ConnectionStatusChanged += connectionStatusChanged;
            this._pluginLogger = pluginLogger;       
        }

        public void OnSuccess(LogoutResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "LogoutResultListener.OnSuccess");
            _pluginLogger.Log(LoggingLevel.DEBUG, "Logout successfull: ");
            // Raised before TCS completes, so the status is already reset when the awaiting code
            // continues.
            ConnectionStatusChanged?.Invoke(ConnectionStatus.UnInitialised);
            TCS.TrySetResult(true);
        }

        /// <summary>
        /// Failure logs nothing about the result and raises no status change, so the connection
        /// status stays as it was.
        /// </summary>
        public void OnFailure(LogoutFailureResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "LogoutResultListener.OnFailure");
            TCS.TrySetResult(false);
        }

        public void OnTimeout(TimeoutReason reason)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "LogoutResultListener.OnTimeout");
            TCS.TrySetResult(false);
        }
    }
}
