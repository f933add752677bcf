/*
 * Holds one pending webhook result at a time for the transaction in progress. StartTransactionTask
 * records the transaction id and creates a fresh completion source, replacing any earlier one. The
 * webhook side checks IsTransactionIdMatch and completes the task through
 * SetTransactionTaskResult, while WaitForTransactionTaskAsync races that task against the
 * configured timeout. The caller and the webhook receiver must use the same instance for a result
 * to reach the waiter.
 */
using Adyen.Model.Notification;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver;

internal class TaskService : ITaskService
{
    private TaskCompletionSource<NotificationRequestItem> _TransactionTaskTcs;
    private readonly IPluginLogger _pluginLogger;
    private readonly ISettingsService _settingsService;

    private string _transactionId;

    public TaskService(IPluginLogger pluginLogger, ISettingsService settingsService)
    {
        _pluginLogger = pluginLogger;
        _settingsService = settingsService;
    }

    public void StartTransactionTask(string transactionId)
    {
        _transactionId = transactionId;
        // RunContinuationsAsynchronously keeps the awaiting code from running inline on the thread
        // that sets the result.
        _TransactionTaskTcs = new TaskCompletionSource<NotificationRequestItem>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public void SetTransactionTaskResult(NotificationRequestItem result)
    {
        // TrySetResult ignores a second or late result, such as a duplicate notification or one
        // arriving after a timeout has cancelled the task.
        _TransactionTaskTcs?.TrySetResult(result);
    }

    public Task<NotificationRequestItem> GetTransactionTask()
    {
        return _TransactionTaskTcs?.Task;
    }

    public bool IsTransactionIdMatch(string transactionId)
    {
        // Before any transaction id is recorded, no incoming id matches.
        if (string.IsNullOrEmpty(_transactionId))
        {
            return false;
        }
        
        return _transactionId == transactionId;
    }

    public bool IsTaskRunning()
    {
        return _TransactionTaskTcs is { Task.IsCompleted: false };
    }

    public async Task<NotificationRequestItem> WaitForTransactionTaskAsync(TransactionType transactionType, MelveDex.Domain.EFT.EFTProgressUpdate progressUpdate)
    {
        var message = $"Waiting for {transactionType} response. This typically takes about 60 seconds, but may take longer.";
        progressUpdate?.Invoke(message);

        // The setting is in seconds, so a value of 90 gives 90000 ms.
        var timeoutInMilliseconds = _settingsService.GetValueInt(SettingType.TimeoutValue) * 1000;
        var webhookTask = GetTransactionTask();
        var timeoutTask = Task.Delay(timeoutInMilliseconds);
        
        if (await Task.WhenAny(webhookTask, timeoutTask) == timeoutTask)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"Waiting for {transactionType} webhook timed out.");
            // Cancelling marks the task finished, so IsTaskRunning reports false and later results
            // are ignored.
            _TransactionTaskTcs?.TrySetCanceled();
            return null;
        }

        progressUpdate?.Invoke($"Received {transactionType} response");
        return await webhookTask;
    }
}
