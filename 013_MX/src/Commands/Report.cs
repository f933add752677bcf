/*
 * Builds the reporting requests that read transactions held by the terminal. These return the last
 * authorization, all stored transactions, or one transaction looked up by UID or transaction id.
 * Each nested class derives from Report and fills the inherited RequestModel in its constructor
 * with the command model, the session id and a "1"/"0" training flag; sending comes from
 * MxCommands. Only GET_TRANS_DETAILS takes arguments that shape the request.
 */
using MX.Models;
using MX.Infra;
using MX.Models.CommandsStruct;

namespace MX.Commands
{
    /// <summary>
    /// This class is a sub class of MxCommands
    /// this class group of comands related reporting case.    
    /// </summary>
    public abstract class Report : MxCommands
    {
        #region -- Classes --
        
        /// <summary>
        /// This class Sends LAST_AUTH command to the device
        /// the LAST_AUTH command retrieve last successful transaction data in the machine memory
        /// </summary>
        public class LAST_AUTH : Report
        {
            public LAST_AUTH(int SessionId = 0, bool IsTrainingMode = false)
            {
                // No filter or timeout is set; only the session fields go with the request.
                this.RequestModel = new MX.Models.CommandsStruct.LAST_AUTH();
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public LAST_AUTH(string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.LAST_AUTH();
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }
        
        /// <summary>
        /// This class Sends TRAN_AUTH command to the device
        /// the TRAN_AUTH command retrieve all transactions in the machine memory
        /// </summary>
        public class TRAN_AUTH : Report
        {
            /// <summary>
            /// Like LAST_AUTH this request carries no filter; the model type alone selects the
            /// report.
            /// </summary>
            public TRAN_AUTH(int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.TRAN_AUTH();
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public TRAN_AUTH(string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.TRAN_AUTH();
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        public class GET_TRANS_DETAILS : Report
        {
            /// <summary>
            /// The three checks run in order, and each later match replaces the model: ("U1", "")
            /// sends only UID, ("", "T1") only TRANS_ID, and ("U1", "T1") ends with both. A null
            /// argument is not equal to "" and therefore counts as supplied.
            /// </summary>
            public GET_TRANS_DETAILS(string ByUid, string ByTransId, int SessionId = 0, bool IsTrainingMode = false)
            {
                if (ByUid != "")
                {
                    this.RequestModel = new MX.Models.CommandsStruct.GET_TRAN_DETAILS() { UID = ByUid };
                }
                if (ByTransId != "")
                {
                    this.RequestModel = new MX.Models.CommandsStruct.GET_TRAN_DETAILS() { TRANS_ID = ByTransId };
                }
                // This check runs last so that supplying both keys sends both, rather than only
                // the transaction id set just above.
                if (ByUid != "" && ByTransId != "")
                {
                    this.RequestModel = new MX.Models.CommandsStruct.GET_TRAN_DETAILS() { UID = ByUid, TRANS_ID = ByTransId };
                }
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
             
            /// <summary>
            /// The selection is the same as in the int overload; SessionId is a string here and
            /// must be non-null, since ToString is called on it.
            /// </summary>
            public GET_TRANS_DETAILS(string ByUid, string ByTransId, string SessionId ,bool IsTrainingMode = false)
            {
                if (ByUid != "")
                {
                    this.RequestModel = new MX.Models.CommandsStruct.GET_TRAN_DETAILS() { UID = ByUid };
                }
                if (ByTransId != "")
                {
                    this.RequestModel = new MX.Models.CommandsStruct.GET_TRAN_DETAILS() { TRANS_ID = ByTransId };
                }
                if (ByUid != "" && ByTransId != "")
                {
                    this.RequestModel = new MX.Models.CommandsStruct.GET_TRAN_DETAILS() { UID = ByUid, TRANS_ID = ByTransId };
                }
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }
        #endregion
    }
}
