/*
 * Defines the general terminal commands: cancel, locale change and reboot. Each nested class
 * derives directly from MxCommands rather than from General. Its constructor fills RequestModel
 * with the command model, the session id and a "1"/"0" training flag, and it is sent through the
 * inherited SendCommand. Only REBOOT overrides SendCommand, so that a successful reply closes the
 * gateway connection.
 */
using MX.Models;
using MX.Infra;
using MX.Models.CommandsStruct;
using MX.Models.CommandsStruct.GeneralCommands;

namespace MX.Commands
{
    /// <summary>
    /// This class is a sub class of MxCommands
    /// this class group of comands don't have family.    
    /// </summary>
    public abstract class General : MxCommands
    {
        #region -- Classes --

        /// <summary>
        /// This class Sends CANCEL command to the device
        /// the CANCEL command dismiss the last command sent to device
        /// </summary>
        public class CANCEL : MxCommands
        {
            public CANCEL(int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.GeneralCommands.CANCEL();
                // CANCEL sets a terminal timeout of 10 through SetTerminalTimeOut rather than
                // through a TIMEOUT field; both overloads use the same value.
                this.RequestModel.SetTerminalTimeOut(10);
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            /// <summary>
            /// String session-id overload; SessionId must be non-null because ToString is called on
            /// it.
            /// </summary>
            public CANCEL(string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.GeneralCommands.CANCEL();
                this.RequestModel.SetTerminalTimeOut(10);
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// Changes the terminal language; the language string is passed through unchanged into
        /// LANGUAGE.
        /// </summary>
        public class SET_TERMINAL_LOCALE : MxCommands
        {
            public SET_TERMINAL_LOCALE(string language, int SessionId = 0, bool IsTrainingMode = false)
            {
                if (language != null)
                {
                    this.RequestModel = new MX.Models.CommandsStruct.GeneralCommands.SET_TERMINAL_LOCALE() { LANGUAGE = language };
                }
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public SET_TERMINAL_LOCALE(string language, string SessionId, bool IsTrainingMode = false)
            {
                if (language != null)
                {
                    this.RequestModel = new MX.Models.CommandsStruct.GeneralCommands.SET_TERMINAL_LOCALE() { LANGUAGE = language };
                }
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// This class Sends REBOOT command to the device
        /// the REBOOT command reboot the terminal device
        /// </summary>
        public class REBOOT : MxCommands
        {
            public REBOOT(int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.GeneralCommands.REBOOT_DEVICE();
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public REBOOT(string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.GeneralCommands.REBOOT_DEVICE();
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            /// <summary>
            /// override method
            /// </summary>
            /// <returns></returns>
            public override Response SendCommand()
            {
                var result = base.SendCommand();
                // RESULT_CODE is compared as the text "0"; a null response or any other code
                // leaves the connection open, and the response is returned either way.
                if (result != null && result.RESULT_CODE == "0")
                {
                    // The gateway is disconnected only after the reply has been read and judged
                    // successful, so the reply itself is never lost to the disconnect.
                    Gateway.Disconnect();
                }
                return result;
            }
        }

        #endregion
    }
}
