/*
 * Snapshots a TransactionManager's status into plain fields once, at construction. From that
 * status it works out whether the integrator must act, whether this is the final message, and a
 * display text looked up through Information.GetMessage. Later changes to the manager are not
 * reflected in the fields.
 */
namespace MelveDex.Plugin.Velletix.Standard
{
    using ZalnoNex;

    internal class ManagerInfo
    {
        public TransactionManagerStatus Status;

        public ReasonCode ReasonCode;

        /// <summary>
        /// Holds the reason code nested in the status data when that data is a
        /// PaymentManagerProcessing, otherwise Unknown; it takes priority over ReasonCode when
        /// choosing the message.
        /// </summary>
        public ReasonCode StatusData;

        public string ProgressMessage;
        public bool ActionNeeded;
        public bool IsLastMessage;

        /// <summary>
        /// The manager must be non-null, because GetReasonCode dereferences it directly.
        /// </summary>
        public ManagerInfo(TransactionManager manager)
        {
            ActionNeeded = GetActionNeeded(manager);
            ReasonCode = GetReasonCode(manager);
            Status = GetTransactionManagerStatus(manager);
            // StatusData and ReasonCode must be set before the next two calls, which read those
            // fields rather than the manager.
            StatusData = GetStatusData(manager);
            ProgressMessage = GetProgressMessage();
            IsLastMessage = GetIsLastMessage(manager);
        }

        public string GetInfoString()
        {
            return $"Transaction status \n" +
                $"    Transaction manager status: {Status.ToString()}\n" +
                $"    Reason code: {ReasonCode.ToString()}\n" +
                $"    StatusData: {StatusData.ToString()}\n" +
                $"    Message: {ProgressMessage}\n" +
                $"    ActionNeeded: {ActionNeeded.ToString()}";
        }

        private ReasonCode GetReasonCode(TransactionManager manager)
        {
            if (manager.Status == null) return ReasonCode.Unknown;
            return (ReasonCode)manager.Status.ReasonCode;
        }

        private bool GetIsLastMessage(TransactionManager manager)
        {
            if (manager?.Status == null) return false;

            // These reason codes in the status data count as the last message even while the
            // manager status is not ProcessingComplete.
            if (StatusData == ReasonCode.SignatureVerification ||
                StatusData == ReasonCode.VoiceReferral ||
                StatusData == ReasonCode.AVSandCSCResult ||
                StatusData == ReasonCode.PaymentNeedsToBeConfirmed ||
                StatusData == ReasonCode.PaymentDeclined)
                return true;

            var transactionManagerStatus = GetTransactionManagerStatus(manager);
            if (transactionManagerStatus == TransactionManagerStatus.ProcessingComplete)
                return true;

            return false;
        }

        private bool GetActionNeeded(TransactionManager manager)
        {
            if (manager?.Status == null) return false;

            var transactionManager = GetTransactionManagerStatus(manager);

            // Only these two statuses need a response; any other status, including Unknown when
            // Status is null, gives false.
            if (transactionManager == TransactionManagerStatus.ActionFromIntegrator ||
                transactionManager == TransactionManagerStatus.WaitingOnCardAcceptor)
                return true;
            else
                return false;
        }

        private TransactionManagerStatus GetTransactionManagerStatus(TransactionManager manager)
        {
            if (manager.Status == null) return TransactionManagerStatus.Unknown;
            return (TransactionManagerStatus)manager.Status.TransactionManagerStatus;
        }

        private ReasonCode GetStatusData(TransactionManager manager)
        {
            var paymentManagerProcessing = manager.Status?.StatusData as PaymentManagerProcessing;
            if (paymentManagerProcessing == null) return ReasonCode.Unknown;
            return (ReasonCode)paymentManagerProcessing.ReasonCode;
        }

        private string GetProgressMessage()
        {
            try
            {
                // Example: with no PaymentManagerProcessing data, StatusData is Unknown, so the
                // top-level reason code is looked up instead.
                if (StatusData == ReasonCode.Unknown)
                    return Information.GetMessage((int)ReasonCode);
                return Information.GetMessage((int)StatusData);
            }
            catch
            {
                // Any failure during the lookup yields an empty message, the same value
                // Information.GetMessage returns for an unmapped code.
                return string.Empty;
            }
        }
    }
}
