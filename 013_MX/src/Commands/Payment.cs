/*
 * Builds the card-payment requests: card discovery, authorization, gift-card load and token query.
 * Each nested class derives from Payment and fills the inherited RequestModel in its constructor
 * with the command model, its timeout, the session id and a "1"/"0" training flag. Sending is left
 * to MxCommands. DISCOVERY lengthens its timeout for manual entry, AUTHORIZE sets a terminal
 * timeout instead of a TIMEOUT field, and LOAD converts the amount to hundredths. SendCancel sends
 * a General.CANCEL when Gateway.AllowCancelInOperation permits, and otherwise records the refusal
 * in IsCancelDismised.
 */
using System.Linq;

using MX.Models;
using MX.Infra;
using MX.Models.CommandsStruct;
namespace MX.Commands
{
    /// <summary>
    /// This class is a sub class of MxCommands
    /// this class Command all operations on card       
    /// </summary>
    public abstract class Payment : MxCommands
    {
        /// <summary>
        /// sends cancel to device
        /// </summary>
        public void SendCancel()
        {

            // The flag is reset before the check so it reflects only this call.
            IsCancelDismised = false;
            if (Gateway.AllowCancelInOperation)
            {

                // The cancel is sent with session 0 and training off regardless of the running
                // command's settings, and the returned Response is ignored.
                General.CANCEL Cmd = new General.CANCEL();
                Cmd.SendCommand();

            }
            else
                IsCancelDismised = true;
        }

        #region -- Classes --

        /// <summary>
        /// This class Sends DISCOVERY command to the device
        /// the DISCOVERY command obtain cards details from  connected device
        /// </summary>
        public class DISCOVERY : Payment
        {
            public DISCOVERY(MX.Models.CommandsStruct.discoverTransactionDetails DiscoveryTransactionDetail, int Timeout = 60, int SessionId = 0, bool IsTrainingMode = false)
            {
                // Manual entry with the timeout still at 60 is raised to 300, so a manual request
                // with the default timeout sends "300" while Timeout 90 stays "90". An explicit 60
                // cannot be told apart from the default and is raised too.
                // DiscoveryTransactionDetail must be non-null, since MANUAL is read first.
                if(DiscoveryTransactionDetail.MANUAL=="1" && Timeout == 60)
                    Timeout = 300;

                this.RequestModel = new MX.Models.CommandsStruct.DISCOVERY() { TRANSACTION_DETAILS = DiscoveryTransactionDetail, TIMEOUT = Timeout.ToString() };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public DISCOVERY(MX.Models.CommandsStruct.discoverTransactionDetails DiscoveryTransactionDetail, int Timeout, string SessionId, bool IsTrainingMode = false)
            {
                // Timeout has no default in this overload, but the same 60-to-300 rule for manual
                // entry applies.
                if (DiscoveryTransactionDetail.MANUAL == "1" && Timeout == 60)
                    Timeout = 300;

                this.RequestModel = new MX.Models.CommandsStruct.DISCOVERY() { TRANSACTION_DETAILS = DiscoveryTransactionDetail, TIMEOUT = Timeout.ToString() };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// This class Sends AUTHORIZE command to the device
        /// the AUTHORIZE command send amount and cardholder information to the host for authorize the credit transaction
        /// </summary>
        public class AUTHORIZE : Payment
        {
            public AUTHORIZE(MX.Models.CommandsStruct.transactionDetails TransactionDetail, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.AUTHORIZE() { TRANSACTION_DETAILS = TransactionDetail };
                // The terminal timeout is 300 in this overload and 180 in the string-SessionId
                // overload below.
                this.RequestModel.SetTerminalTimeOut(300);
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            
            public AUTHORIZE(MX.Models.CommandsStruct.transactionDetails TransactionDetail, string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.AUTHORIZE() { TRANSACTION_DETAILS = TransactionDetail };
                this.RequestModel.SetTerminalTimeOut(180);
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
             
        }

        /// <summary>
        /// This class Sends LOAD command to the device
        /// the LOAD command load values to gift card
        /// </summary>
        public class LOAD : Payment
        {
            public LOAD(decimal Amount, int BatchID, int SessionId = 0, bool IsTrainingMode = false)
            {
                // Amount is scaled to hundredths and formatted as decimal text in the current
                // culture. For example, 12.34m gives "1234.00", because decimal keeps the
                // operand's two fractional digits, and 5m gives "500".
                this.RequestModel = new MX.Models.CommandsStruct.LOAD() { AMOUNT = (Amount * 100).ToString(), BATCH_ID = BatchID.ToString() };
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            public LOAD(decimal Amount, int BatchID, string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.LOAD() { AMOUNT = (Amount * 100).ToString(), BATCH_ID = BatchID.ToString() };
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        public class TOKEN_QUERY : Payment
        {
            public TOKEN_QUERY(bool IsManuelEntry, bool IsRestrictToken, int TimeOut = 60, int SessionId = 0, bool IsTrainingMode = false)
            {
                // Both flags become "1" or "0"; TimeOut defaults to 60 only in this overload.
                this.RequestModel = new MX.Models.CommandsStruct.TOKEN_QUERY() { MANUAL_ENTRY = (IsManuelEntry ? "1" : "0"), RESTRICT_TOKEN = (IsRestrictToken ? "1" : "0"), TIMEOUT = TimeOut.ToString() };
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            public TOKEN_QUERY(bool IsManuelEntry, bool IsRestrictToken, int TimeOut, string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.TOKEN_QUERY() { MANUAL_ENTRY = (IsManuelEntry ? "1" : "0"), RESTRICT_TOKEN = (IsRestrictToken ? "1" : "0"), TIMEOUT = TimeOut.ToString() };
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        #endregion
    }
}
