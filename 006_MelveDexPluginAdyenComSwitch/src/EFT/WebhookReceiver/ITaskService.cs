/*
 * Declares a pending transaction task. The task is started with a referenced refund identifier,
 * completed with a notification item and awaited with progress updates.
 */
using Adyen.Model.Notification;
using MelveDex.Domain.EFT;
using System.Threading.Tasks;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.WebhookReceiver
{
    internal interface ITaskService
    {
        void StartTransactionTask(string referencedRefundTransactionId);
        
        void SetTransactionTaskResult(NotificationRequestItem result);
        
        Task<NotificationRequestItem> GetTransactionTask();
        
        /// <summary>
        /// Tests a transaction identifier against the task.
        /// </summary>
        bool IsTransactionIdMatch(string transactionId);
        
        bool IsTaskRunning();

        /// <summary>
        /// Awaits the notification, taking the transaction type and a progress callback.
        /// </summary>
        Task<NotificationRequestItem> WaitForTransactionTaskAsync(TransactionType transactionType, EFTProgressUpdate progressUpdate);
    }
}
