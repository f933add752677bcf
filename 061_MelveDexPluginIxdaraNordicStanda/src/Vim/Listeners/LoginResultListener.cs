/*
 * Turns the result of a terminal login into a bool on TCS and reports a successful login as
 * ConnectionStatus.Active to the handler passed to the constructor. Failure and timeout only log
 * and complete TCS with false, leaving the connection status untouched. TCS must be assigned
 * before login starts.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Listeners
{
    class LoginResultListener : ILoginResultListener
    {
        public TaskCompletionSource<bool> TCS { get; set; }

        private readonly PluginLogger _pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;
        public LoginResultListener(ConnectionStatusChanged connectionStatusChanged, PluginLogger pluginLogger)
        {
            // The handler is subscribed here, so it fires on this listener's success without the
            // caller subscribing separately.
            this.ConnectionStatusChanged += connectionStatusChanged;
            _pluginLogger = pluginLogger;
        }

        public void OnSuccess(LoginResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "LoginResultListener.OnSuccess");
            _pluginLogger.Log(LoggingLevel.DEBUG, "Login successfull: ");            
            _pluginLogger.Log(LoggingLevel.DEBUG, "TerminalGlobalStatus: " + result.TerminalGlobalStatus.ToString());
            // Raised before TCS completes, so handlers have already seen Active when the awaiting
            // code resumes.
            ConnectionStatusChanged?.Invoke(ConnectionStatus.Active);
            TCS.TrySetResult(true);
        }

        public void OnFailure(LoginFailureResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "LoginResultListener.OnFailure");
            _pluginLogger.Log(LoggingLevel.ERROR, "Login Failed Error: " + result.Error.ToString());
            _pluginLogger.Log(LoggingLevel.ERROR, "Login Failed, additionalReason: " + result.AdditionalReason);
            TCS.TrySetResult(false);
        }

        public void OnTimeout(TimeoutReason reason)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "LoginResultListener.OnTimeout");
            TCS.TrySetResult(false);
        }
    }
}
