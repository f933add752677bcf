/*
 * Collects the result of a transaction status query into transactionResponse and signals
 * completion on TCS. Success and failure each build the response through
 * TransactionResponseBuilder; if building throws, the exception is logged and an Error response
 * with a fixed message is stored instead. TCS reports only which callback fired (true for success,
 * false for failure or timeout), so callers read ResultCode from transactionResponse rather than
 * relying on the bool. TCS must be assigned before the query starts.
 */
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Response;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Listeners
{
    class TransactionStatusResultListener : ITransactionStatusResultListener
    {
        public TaskCompletionSource<bool> TCS { get; set; }
        /// <summary>
        /// Null until one of the callbacks runs; each callback assigns it before completing TCS, so
        /// code awaiting TCS sees the value.
        /// </summary>
        public TransactionResponse transactionResponse;
        private readonly PluginLogger _pluginLogger;
        public TransactionStatusResultListener(PluginLogger pluginLogger)
        {
            this._pluginLogger = pluginLogger;
        }

        public void OnSuccess(TransactionStatusResult statusResult)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionStatusResultListener.OnSuccess");            
            try
            {
                transactionResponse = TransactionResponseBuilder.BuildSuccessfulTransactionResponse(statusResult, _pluginLogger);
                _pluginLogger.Log(LoggingLevel.TRACE, transactionResponse.ToString());
            }
            catch(Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.ToString());
                transactionResponse = new TransactionResponse
                {
                    ResultCode = ResultCode.Error,
                    EftMessage = "Unexpected result received"
                };
            }
            finally
            {
                // For example, if the builder throws on a success result, TCS still completes with
                // true while transactionResponse holds ResultCode.Error.
                TCS.TrySetResult(true);
            }           
        }

        public void OnFailure(TransactionStatusFailureResult statusResult)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionStatusResultListener.OnFailure");
            try
            {
                transactionResponse = TransactionResponseBuilder.BuildUnSuccessfulTransactionResponse(statusResult, _pluginLogger);
                _pluginLogger.Log(LoggingLevel.TRACE, transactionResponse.ToString());                
            }
            catch(Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.ToString());
                transactionResponse = new TransactionResponse
                {
                    ResultCode = ResultCode.Error,
                    EftMessage = "Unexpected result received"
                };
            }
            finally
            {
                // Placed in finally so TCS is completed whether or not building the response
                // succeeded.
                TCS.TrySetResult(false);
            }            
        }

        public void OnTimeout(TimeoutReason p0)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionStatusResultListener.OnTimeout");
            // A timeout gets its own Error response without calling the builder, so
            // transactionResponse is not null for the caller.
            transactionResponse = new TransactionResponse
            {
                ResultCode = ResultCode.Error,
                EftMessage = "Timeout occurred"
            };
            TCS.TrySetResult(false);
        }
    }
}
