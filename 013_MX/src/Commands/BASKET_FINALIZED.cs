/*
 * Builds the request sent once the basket is final. Every constructor creates a new request model
 * holding the final amount as two-decimal text, and the longer overloads also add a cash amount
 * and a timeout. The session ID and the training flag ("1" or "0") are set last.
 */
using MX.Models;
using MX.Models.CommandsStruct.SessionCommands;

namespace MX.Commands
{
    public abstract partial class Session : MxCommands
    {
        /// <summary>
        /// Call after all manipulations on basket
        /// </summary>
        public class BASKET_FINALIZED : Session
        {
            public BASKET_FINALIZED(decimal final_amount, int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.BASKET_FINALIZED() { FINAL_AMOUNT = final_amount.ToString("0.00") };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            /// <summary>
            /// If the call passes a final amount and an int, the compiler picks the first
            /// constructor, so BASKET_FINALIZED(10m, 5) sets session 5 rather than a cash amount of
            /// 5; pass 5m to reach this one.
            /// </summary>
            public BASKET_FINALIZED(decimal final_amount, decimal Cash_Amount, int TimeOut = 60, int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.BASKET_FINALIZED() { TIMEOUT = TimeOut.ToString(), FINAL_AMOUNT = final_amount.ToString("0.00"), CASH_AMOUNT = Cash_Amount.ToString("0.00") };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            public BASKET_FINALIZED(decimal final_amount, decimal Cash_Amount, int TimeOut, string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.BASKET_FINALIZED() { TIMEOUT = TimeOut.ToString(), FINAL_AMOUNT = final_amount.ToString("0.00"), CASH_AMOUNT = Cash_Amount.ToString("0.00") };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }
    }
}
