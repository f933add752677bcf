/*
 * Builds the request that opens a transaction from an invoice, a cashier, a shift, a business date
 * and an optional POS address and port. It turns the shift into text and the date into eight
 * digits of year, month and day. Each constructor then sets the session ID and the training flag,
 * and the third one adds a show-screen flag.
 */
using MX.Models;
using MX.Models.CommandsStruct.SessionCommands;
using System;

namespace MX.Commands
{
    public abstract partial class Session : MxCommands
    {

        public class START_TRANSACTION : Session
        {
            public START_TRANSACTION(string invoice, string cashierID, int shiftID, DateTime BUSINESSDATE, int SessionId = 0, bool IsTrainingMode = false, string POS_IP = null, string POS_PORT = null)
            {
                // Only the date part is written with "yyyyMMdd", so the time of day in
                // BUSINESSDATE is dropped; POS_IP and POS_PORT stay null unless they are given.
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.START_TRANSACTION() { INVOICE = invoice, CASHIER_ID = cashierID, SHIFT_ID = shiftID.ToString(), BUSINESSDATE = BUSINESSDATE.ToString("yyyyMMdd"), POS_IP = POS_IP, POS_PORT = POS_PORT };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            public START_TRANSACTION(string invoice, string cashierID, int shiftID, DateTime BUSINESSDATE, string SessionId, bool IsTrainingMode = false, string POS_IP = null, string POS_PORT = null)
            {
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.START_TRANSACTION() { INVOICE = invoice, CASHIER_ID = cashierID, SHIFT_ID = shiftID.ToString(), BUSINESSDATE = BUSINESSDATE.ToString("yyyyMMdd"), POS_IP = POS_IP, POS_PORT = POS_PORT };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            /// <summary>
            /// ShowScreen comes before SessionId, so a call with a bool in that place picks this
            /// overload, while a string there picks the one above.
            /// </summary>
            public START_TRANSACTION(string invoice, string cashierID, int shiftID, DateTime BUSINESSDATE, bool ShowScreen, string SessionId, bool IsTrainingMode = false, string POS_IP = null, string POS_PORT = null)
            {
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.START_TRANSACTION() { INVOICE = invoice, CASHIER_ID = cashierID, SHIFT_ID = shiftID.ToString(), BUSINESSDATE = BUSINESSDATE.ToString("yyyyMMdd"), POS_IP = POS_IP, POS_PORT = POS_PORT, SHOW_SCREEN = ShowScreen ? "1" : "0" };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

    }
}
