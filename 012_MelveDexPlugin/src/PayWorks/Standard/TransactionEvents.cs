/*
 * Bridges the Payworks callbacks for one transaction to a blocking result for the host. StartTCS
 * must run before each transaction. The library then reports progress through
 * TransactionStatusUpdated, which records the abortable flag and raises ProgressUpdateEvent. It
 * finishes through TransactionCompleted, which builds a response and completes the task source
 * that GetResult waits on.
 */
using Payworks.PayClient.Transactions;
using Payworks.PayClient;
using MelveDex.Domain.EFT;
using System.Threading.Tasks;
using System;
using Payworks.PayClient.Errors;
using MelveDex.Domain;
using Payworks.PayClient.Transactions.Actions;

namespace MelveDex.Plugin.PayWorks.Standard
{
    class TransactionEvents
    {
        /// <summary>
        /// Holds the latest abortable flag from the library and is cleared on completion.
        /// </summary>
        public bool Abortable { get; set; }

        /// <summary>
        /// Created by StartTCS; calling GetResult or reaching TransactionCompleted before the first
        /// StartTCS hits a null reference.
        /// </summary>
        private TaskCompletionSource<TransactionResponse> tcs;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Handed to ResponseConstructor on completion, which copies it into ReceiptConstructor's
        /// static width.
        /// </summary>
        public int ReceiptLineWidth;
        public TransactionEvents (PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }


        public event ProgressUpdate ProgressUpdateEvent;
        public delegate void ProgressUpdate(string message);

        public void TransactionStatusUpdated(Transaction transaction, TransactionProcessDetails transactionProcessDetails, bool abortable)
        {
            Abortable = abortable;
            // Information entries are joined with single spaces, e.g. "Insert" and "card" give
            // "Insert card".
            string response = string.Join(" ", transactionProcessDetails.Information);
            _pluginLogger.Log(LoggingLevel.DEBUG, "status update: " + response);
            OnTransacitonStatusUpdate(response);
            
        }

        /// <summary>
        /// Only logs the abort outcome and any error; it neither changes Abortable nor completes
        /// the task source.
        /// </summary>
        public void AbortOperationCompleted(AbortStatus status, Error error)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "AbortOperationCompleted()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "Cancel status: " + status);
            if (error != null)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "Error while canceling" + error.Message);
            }
        }

        public void TransactionActionRequired(ActionType type)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "TransactionActionRequired: " + type);
        }

        public void TransactionCompleted(Transaction transaction, TransactionProcessDetails transactionProcessDetails, Error error)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "TransactionCompleted()");
            try
            {
                // Cleared first so the transaction stops counting as abortable even if building
                // the response fails.
                Abortable = false;
                if (error != null)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Error type: " + error.Type + "\nError Message: " + error.Message);
                    var errorResponse = ResponseConstructor.CreateErrorResponse(transaction, error);
                    tcs.SetResult(errorResponse);
                }
                else
                {
                    var _responseConstructor = new ResponseConstructor();
                    var response = _responseConstructor.CreateTransactionResponse(transaction, transactionProcessDetails, ReceiptLineWidth, _pluginLogger);
                    tcs.SetResult(response);
                }
            }catch(Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                // The caller sees this fixed message; the underlying exception message is only
                // logged.
                var responseError = new Error { Message = "Unable to create transaction response" };
                var errorResponse = ResponseConstructor.CreateErrorResponse(transaction, responseError);
                tcs.SetResult(errorResponse);
            }
        }

        /// <summary>
        /// Blocks on Task.Result until TransactionCompleted sets the result, with no timeout.
        /// </summary>
        public TransactionResponse GetResult ()
        {
            return tcs.Task.Result;
        }

        public void StartTCS ()
        {
            tcs = new TaskCompletionSource<TransactionResponse>();
        }

        private void OnTransacitonStatusUpdate(string message)
        {
            ProgressUpdateEvent?.Invoke(message);
        }
    }
}
