/*
 * Nested command classes under Admin each build one request model in their constructors, filling
 * SESSION_ID and TRAINING_MODE ("1" or "0"), and use the inherited MxCommands.SendCommand to
 * deliver it through Gateway. Most types offer an int and a string session-id overload that differ
 * only in how the id reaches the model. REGISTER_POS calls Gateway.SetKTK and sends a PING with a
 * fixed session id from inside its constructor, so constructing it already talks to the terminal.
 * EXCHANGE_KEYS and STATUS add post-send steps that write results into Gateway state, so their
 * outcome carries over to later commands.
 */
using MX.Models.CommandsStruct.GeneralCommands;
using MX.Models.CommandsStruct.SessionCommands;
using MX.Models.CommandsStruct;

namespace MX.Commands
{
    /// <summary>
    /// Abstract base for the admin commands; it adds nothing to MxCommands beyond grouping the
    /// nested types.
    /// </summary>
    public abstract class Admin : MxCommands
    {

        public class PING : Admin
        {
            /// <summary>
            /// The int id is turned into text with ToString, so the default 0 is sent as "0".
            /// </summary>
            public PING(int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.PING();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";

            }

            /// <summary>
            /// String overload; SessionId must not be null because ToString is called on it.
            /// </summary>
            public PING(string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.PING();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            /// <summary>
            /// Overwrites the session id set by the constructor with a fixed string and sends
            /// synchronously, so the instance's own id is gone after this call; the response is
            /// left in Response rather than returned.
            /// </summary>
            public void ResetTerminalTimeStump()
            {
                RequestModel.SESSION_ID = "29927ae0-f4a2-4c1c-a5d6-82aba0444681";
                SendCommand();
            }

            /// <summary>
            /// Same pattern as ResetTerminalTimeStump, with a different fixed session id string.
            /// </summary>
            public void DoHeartBeat()
            {
                RequestModel.SESSION_ID = "596fbaa6-17d7-443b-abcb-a0d57c70adad";
                SendCommand();
            }
            /// <summary>
            /// Sends the ping with SESSION_ID set to "Reset".
            /// </summary>
            public void ResetFactoryDeafult()
            {
                RequestModel.SESSION_ID = "Reset";
                SendCommand();
            }
        }
        /// <summary>
        /// The constructors fill the registration model but do not send it; the caller still has to
        /// call SendCommand, while the ping inside each constructor is sent at once.
        /// </summary>
        public class REGISTER_POS : Admin
        {

            /// <summary>
            /// Store, lane and type go in as given; CHAIN and TID stay unset in this overload.
            /// </summary>
            public REGISTER_POS(string Store, string Lane, string Pos_type, int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.REGISTER_POS() { STORE = Store, LANE = Lane, POS_TYPE = Pos_type };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
                //Register POS inviltead the ping commanded , so the register is active
                 Gateway.SetKTK("", "");
                // Gateway.SetKTK has just been given empty values, so this ping goes out after
                // that call; the ping is sent synchronously under the shared lock, so the
                // constructor blocks until it returns.
                PING ping = new PING(SessionId,IsTrainingMode);
                ping.ResetTerminalTimeStump();
                
            }

            /// <summary>
            /// Int values for chain, store and lane become decimal text, e.g. Chain 7 is sent as
            /// "7"; EcrID goes into TID.
            /// </summary>
            public REGISTER_POS(int Chain, int Store, int Lane, string Pos_type, string EcrID, int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.REGISTER_POS() { CHAIN = Chain.ToString(), STORE = Store.ToString(), LANE = Lane.ToString(), POS_TYPE = Pos_type, TID = EcrID };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
                //Register POS inviltead the ping commanded , so the register is active
                Gateway.SetKTK("", "");
                PING ping = new PING(SessionId, IsTrainingMode);
                ping.ResetTerminalTimeStump();
            }
            /// <summary>
            /// Same as the previous overload, but the session id is passed on as text and the inner
            /// PING uses its string constructor.
            /// </summary>
            public REGISTER_POS(int Chain, int Store, int Lane, string Pos_type, string EcrID, string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.REGISTER_POS() { CHAIN = Chain.ToString(), STORE = Store.ToString(), LANE = Lane.ToString(), POS_TYPE = Pos_type, TID = EcrID };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
                //Register POS inviltead the ping commanded , so the register is active
                Gateway.SetKTK("", "");
                PING ping = new PING(SessionId, IsTrainingMode);
                ping.ResetTerminalTimeStump();
            }
        }

        /// <summary>
        /// Key exchange: sends the request, then on success hands the chosen key text and the
        /// returned MAC_KEY to Gateway.SetKTK.
        /// </summary>
        public class EXCHANGE_KEYS : Admin
        {
            /// <summary>
            /// A field initializer runs before either constructor body, so newKTK holds Gateway.KTK
            /// as of construction unless the argument replaces it.
            /// </summary>
            string newKTK = Gateway.KTK;
            /// <summary>
            /// A null or empty KTK keeps the captured Gateway.KTK; KTK "abc" makes newKTK "abc".
            /// The KTK value is not placed in the request model.
            /// </summary>
            public EXCHANGE_KEYS(string KTK, int SessionId = 0, bool IsTrainingMode = false)
            {
                if (KTK != null && KTK != string.Empty)
                    newKTK = KTK;
                RequestModel = new Models.CommandsStruct.EXCHANGE_KEYS();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public EXCHANGE_KEYS(string KTK, string SessionId, bool IsTrainingMode = false)
            {
                if (KTK != null && KTK != string.Empty)
                    newKTK =  KTK;
                RequestModel = new Models.CommandsStruct.EXCHANGE_KEYS();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            /// <summary>
            /// Gateway.SetKTK is reached only when the response exists, carries a MAC_KEY and has
            /// RESULT_CODE "0"; a disconnected terminal yields code "9999" from the base, so
            /// nothing is stored then. The response is returned unchanged either way.
            /// </summary>
            public override Response SendCommand()
            {
                Response resp = base.SendCommand();//Do the regular Send commands

                // private equipment workarround 
                if (resp != null && resp.MAC_KEY != null && resp.RESULT_CODE == "0")
                {
                    //set the MAC value send it to C
                    Gateway.SetKTK(newKTK, resp.MAC_KEY);

                }
                return resp;
            }

        }
        /// <summary>
        /// Status query with an extra path that turns on the try2Fixhour flag for one send.
        /// </summary>
        public class STATUS : Admin
        {
            public STATUS(int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.STATUS();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";

            }

            public STATUS(string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.STATUS();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            /// <summary>
            /// Only forwards to the base send.
            /// </summary>
            public override Response SendCommand()
            {
                Response resp = base.SendCommand();
                return resp;
            }

            /// <summary>
            /// Sets try2Fixhour so that the base SendCommand passes true as the last argument of
            /// Gateway.SendData, then clears it once the call returns. A successful response sets
            /// Gateway.isDayLightSavingSwitchDate, which this method never clears. If the terminal
            /// is disconnected the flag is never used and the local "9999" response is checked like
            /// any other.
            /// </summary>
            public Response try2FixHour() {
                try2Fixhour = true;
                Gateway.log("Try to fix day light saving time issue by adding one hour to this time stump");
               Response resp= base.SendCommand();
               try2Fixhour = false;

               if (resp.IsSuccess)
               {
                   Gateway.isDayLightSavingSwitchDate = true;
                   Gateway.log("Day light saving switch date case found !! : Now adding one hour to each time stump until reset");
               }
               return resp;
            } //end-of-day-light-saving--fix
        }

        /// <summary>
        /// Lane close request with no fields beyond session id and training mode.
        /// </summary>
        public class CLOSE_LANE : Admin
        {
            public CLOSE_LANE(int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.CLOSE_LANE();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";

            }
            public CLOSE_LANE(string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.CLOSE_LANE();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// Lane open request that calls SetTerminalTimeOut(60) on the model before the common
        /// fields.
        /// </summary>
        public class OPEN_LANE : Admin
        {
            public OPEN_LANE(int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.OPEN_LANE();
                // The timeout is set on the model, not on the command object, so it stays with
                // RequestModel when that is handed to Gateway.SendData.
                RequestModel.SetTerminalTimeOut(60);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";

            }
            public OPEN_LANE(string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.OPEN_LANE();
                RequestModel.SetTerminalTimeOut(60);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// internal use commands
        /// </summary>
        public class ERASE_SHVA : Admin
        {
            /// <summary>
            /// Same two-constructor shape as the other admin commands, with no extra fields.
            /// </summary>
            public ERASE_SHVA(int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.ERASE_SHVA();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";

            }
            public ERASE_SHVA(string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.ERASE_SHVA();
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// End-of-day request; every overload calls SetTerminalTimeOut(600), and the overload
        /// chosen decides which batch selector is filled.
        /// </summary>
        public class EOD : Admin
        {
            public EOD(int BatchId, int SessionId = 0, bool IsTrainingMode = false)
            {
                // RequestModel is declared as Transaction, so BATCH_ID is reached through a cast
                // to the EOD model; BatchId 12 is sent as "12".
                RequestModel = new Models.CommandsStruct.EOD();
                ((Models.CommandsStruct.EOD)RequestModel).BATCH_ID = BatchId.ToString();
                RequestModel.SetTerminalTimeOut(600);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";

            }
            public EOD(int BatchId, string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.EOD();
                ((Models.CommandsStruct.EOD)RequestModel).BATCH_ID = BatchId.ToString();
                RequestModel.SetTerminalTimeOut(600);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";

            }
            /// <summary>
            /// Neither BATCH_ID nor BATCH_DATE is set here. EOD("s") or EOD("s", true) land in this
            /// overload, while EOD("d", "s") picks the BatchDate overload below.
            /// </summary>
            public EOD(string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.EOD();
                RequestModel.SetTerminalTimeOut(600);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            /// <summary>
            /// BatchDate is copied as given, with no parsing or format check.
            /// </summary>
            public EOD(string BatchDate, string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.EOD();
                ((Models.CommandsStruct.EOD)RequestModel).BATCH_DATE = BatchDate;
                RequestModel.SetTerminalTimeOut(600);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// Settlement request mirroring the BatchId overloads of EOD, with the same 600 timeout.
        /// </summary>
        public class SETTLE : Admin
        {
            /// <summary>
            /// BATCH_ID is set through a cast because RequestModel is declared as Transaction.
            /// </summary>
            public SETTLE(int BatchId, int SessionId = 0, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.SETTLE();
                ((Models.CommandsStruct.SETTLE)RequestModel).BATCH_ID = BatchId.ToString();
                RequestModel.SetTerminalTimeOut(600);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";

            }
            public SETTLE(int BatchId, string SessionId, bool IsTrainingMode = false)
            {
                RequestModel = new Models.CommandsStruct.SETTLE();
                ((Models.CommandsStruct.SETTLE)RequestModel).BATCH_ID = BatchId.ToString();
                RequestModel.SetTerminalTimeOut(600);
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";

            }
        }
    }
}
