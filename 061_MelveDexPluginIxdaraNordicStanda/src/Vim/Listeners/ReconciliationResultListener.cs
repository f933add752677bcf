/*
 * Reports the outcome of a reconciliation run as a bool on TCS: true on success, false on failure
 * or timeout, with the error and additional reason logged on failure. The terminal's display,
 * input and print requests during the run are only logged, and none of them is answered through
 * the receiver it passes. TCS must be assigned before the run starts.
 */
using MelveDex.Domain;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Listeners
{
    class ReconciliationResultListener : IReconciliationResultListener
    {
        /// <summary>
        /// Set by the caller before the run; only the first TrySetResult takes effect, so a later
        /// timeout cannot overwrite a success.
        /// </summary>
        public TaskCompletionSource<bool> TCS { get; set; }
        private readonly PluginLogger _pluginLogger;

        public ReconciliationResultListener(PluginLogger pluginLogger)
        {
            this._pluginLogger = pluginLogger;
        }
        public void OnSuccess(ReconciliationResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ReconciliationResultListener.OnSuccess");
            TCS.TrySetResult(true);
        }

        public void OnFailure(ReconciliationFailureResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ReconciliationResultListener.OnFailure");
            _pluginLogger.Log(LoggingLevel.ERROR, "Reconciliation Failed Error: " + result.Error.ToString());
            _pluginLogger.Log(LoggingLevel.ERROR, "Reconciliation Failed, additionalReason: " + result.AdditionalReason);
            TCS.TrySetResult(false);
        }

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ReconciliationResultListener.OnDisplayRequest");
        }

        /// <summary>
        /// inputReceiver is not called, so no input is sent back to the terminal from here.
        /// </summary>
        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ReconciliationResultListener.OnInputRequest");
        }

        public void OnInputRequestAborted(InputRequestAbortedData requestAbortedData)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ReconciliationResultListener.OnInputRequestAborted");
        }

        /// <summary>
        /// Unlike AdminResultListener, no receipt is built here and printReceiver is not told that
        /// the print succeeded.
        /// </summary>
        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ReconciliationResultListener.OnPrintRequest");
        }

        public void OnTimeout(TimeoutReason reason)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ReconciliationResultListener.OnTimeout");
            TCS.TrySetResult(false);
        }
    }
}
