/*
 * Turns the terminal's callback-style results into awaitable calls. Each operation has a
 * TaskCompletionSource, and some also have a response object. A Start method creates them, other
 * code completes the source, and the matching Get method awaits it and then clears the fields.
 * Start must run before the matching Get, since Get dereferences the source without a null check.
 * Failures reach awaiting callers two ways: HandleError stores the exception in error and
 * completes pending sources with null, and TerminateAllTasks cancels them.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Domain;
using BBS.BAXI;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nets.Baxi
{
    internal class TaskHandler
    {
        
        //members
        public Exception error;
        public ReportResponse reportResponse;
        public TransactionResponse transactionResponse;
        public GiftCardResponse giftCardResponse;

        //tasks
        public TaskCompletionSource<TransactionResponse> transactionTask;
        public TaskCompletionSource<string> rawTransactionTask;
        public TaskCompletionSource<ReportResponse> reportTask;
        public TaskCompletionSource<ConnectionStatus> reconnectTask;
        public TaskCompletionSource<bool> terminalReadyEventTask;
        public TaskCompletionSource<TransactionResponse> TLDTask;
        public TaskCompletionSource<GiftCardResponse> giftCardTask;

        

        public void StartTransactionTask(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "StartTransactionTask()");
            // A fresh response replaces any previous one, so values from an earlier transaction
            // are not carried into this one.
            transactionResponse = new TransactionResponse();
            transactionTask = new TaskCompletionSource<TransactionResponse>();
        }
        
        public void StartRawTransactionTask(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "StartRawTransactionTask()");
            rawTransactionTask = new TaskCompletionSource<string>();
        }

        public void StartReportTask(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "StartReportTask()");
            reportResponse = new ReportResponse();
            reportTask = new TaskCompletionSource<ReportResponse>();
        }

        public void StartReconnectTask(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "StartReconnectTask()");
            reconnectTask = new TaskCompletionSource<ConnectionStatus>();
        }

        public void StartTerminalReadyEventTask(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "StartTerminalReadyEventTask()");
            terminalReadyEventTask = new TaskCompletionSource<bool>();
        }

        public void StartTLDTask(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "StartTLDTask()");
            // This is a stopgap solution for early cancel of transaction. When TLD results cancels early the last local mode result is nullified tur transactionResponse.
            // If it has been nullified dy a... rather timed issue many things might happen
            transactionResponse = transactionResponse ?? new TransactionResponse();

            TLDTask = new TaskCompletionSource<TransactionResponse>();
        }

        public void StartGiftCardTask(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "StartGiftCardTask()");
            giftCardResponse = new GiftCardResponse();
            giftCardTask = new TaskCompletionSource<GiftCardResponse>();
        }

        public void CancelTLDTask(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "CancelTLDTask()");
            // Relies on transactionResponse being non-null, which StartTLDTask ensures. The
            // cancelled response completes TLDTask; when no TLD task is pending, the response is
            // only marked.
            transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
            TLDTask?.TrySetResult(transactionResponse); //for giftcards
        }

        public async Task<TransactionResponse> GetTransactionResult(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "GetTransactionResult()");
            var result = await transactionTask.Task;
            // Both fields are cleared after the await, so a second Get without a new Start fails
            // on the null source.
            transactionTask = null;
            transactionResponse = null;
            return result;
        }

        public async Task<string> GetRawTransactionResult(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "GetRawTransactionResult()");
            var result = await rawTransactionTask.Task;
            rawTransactionTask = null;
            
            return result;
        }

        public async Task<ReportResponse> GetReportResult(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "GetReportResult()");
            var result = await reportTask.Task;
            reportTask = null;
            reportResponse = null;
            return result;
        }

        public async Task<ConnectionStatus> GetReconnectResult(int timeout, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "GetReconnectResult()");
            return await Task.Run(async () =>
            {
                // timeout is in milliseconds, as Task.Delay takes it, e.g. 30000 waits up to 30
                // seconds.
                Task timeoutTask = Task.Delay(timeout);
                if (await Task.WhenAny(reconnectTask.Task, timeoutTask) == timeoutTask)
                {
                    pluginLogger.Log(LoggingLevel.ERROR, "Reconnecting timed out");
                    // On timeout the result is forced to Inactive; if the source was completed
                    // meanwhile, TrySetResult does nothing and that status is returned instead.
                    reconnectTask.TrySetResult(ConnectionStatus.Inactive);
                }
                // Result does not block here, because the source is complete either from its own
                // completion or from the timeout branch.
                ConnectionStatus result = reconnectTask.Task.Result;
                reconnectTask = null;
                return result;
            });
        }

        public async Task<bool> GetTerminalReadyEvent(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "GetTerminalReadyEvent()");
            bool result = await terminalReadyEventTask.Task;
            terminalReadyEventTask = null;
            return result;
        }

        public async Task<TransactionResponse> GetTLDResult(int timeout, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "GetTLDResult()");
            return await Task.Run(async () =>
            {
                Task timeoutTask = Task.Delay(timeout);
                if (await Task.WhenAny(TLDTask.Task, timeoutTask) == timeoutTask)
                {
                    pluginLogger.Log(LoggingLevel.ERROR, "GetTLDResult timed out");
                    // HandleError completes TLDTask with null, so a timed-out call returns null
                    // and leaves the Timeout exception in error. It also completes any pending
                    // transaction, raw and report sources with null.
                    HandleError(new EFTException(EFTException.EFTErrorCode.Timeout, "Transaction timed out."));
                }
                TransactionResponse result = TLDTask.Task.Result;
                TLDTask = null;
                transactionResponse = null;
                return result;
            });
        }

        public async Task<GiftCardResponse> GetGiftCardResult(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "GetTransactionResult()");
            var result = await giftCardTask.Task;
            giftCardTask = null;
            giftCardResponse = null;
            return result;
        }

        public void HandleError(Exception e)
        {
            error = e;
            // Reconnect, terminal-ready and gift card sources are left untouched, so their
            // awaiters keep waiting; TrySetResult does nothing for sources that are already
            // complete.
            transactionTask?.TrySetResult(null);
            rawTransactionTask?.TrySetResult(null);
            reportTask?.TrySetResult(null);
            TLDTask?.TrySetResult(null);
        }

        public void TerminateAllTasks()
        {
            // Awaiting callers receive a TaskCanceledException; the TLD and gift card sources are
            // neither cancelled nor cleared.
            transactionTask?.TrySetCanceled();
            rawTransactionTask?.TrySetCanceled();
            reportTask?.TrySetCanceled();
            reconnectTask?.TrySetCanceled();
            terminalReadyEventTask?.TrySetCanceled();
            transactionTask = null;
            rawTransactionTask = null;
            reportTask = null;
            reconnectTask = null;
            terminalReadyEventTask = null;
        }
    }
}
