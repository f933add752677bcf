/*
 * Builds the request that closes a session, always passing a fixed 60 to the request model's
 * terminal timeout before setting the session ID and the training flag; the second constructor
 * also sets the show-screen flag. The file also declares the status message kinds and the delegate
 * types for responses, received response strings, echo messages and status-line updates.
 */
using MX.Models.CommandsStruct.SessionCommands;

namespace MX.Commands
{
    public abstract partial class Session : MxCommands
    {
        /// <summary>
        /// Clearing all data related to session ID and perform the process
        /// </summary>
        public class FINISH_TRANSACTION : Session
        {
            public FINISH_TRANSACTION(int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new FINISH_TRAN();
                RequestModel.SetTerminalTimeOut(60);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            /// <summary>
            /// No int-session overload takes ShowScreen, so a session number must be passed as text
            /// here.
            /// </summary>
            public FINISH_TRANSACTION(bool ShowScreen, string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new FINISH_TRAN() { SHOW_SCREEN = ShowScreen ? "1" : "0" };
                RequestModel.SetTerminalTimeOut(60);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }
    }
}
namespace MX
{
    public enum MessageType
    {
        error = 0,
        warning = 1,
        note = 2,
        clear = 3,
        done = 4,
        found = 5
    }

    public delegate void OnResponse(MX.Models.CommandsStruct.Response response);

    public delegate void RecieveHandler(string resp);
    public delegate void echo(string message);
    public delegate void updateStatusLine(MX.MessageType mt, string message);
}
