/*
 * Shared send pipeline for every command: a subclass fills RequestModel, then one of the Send
 * methods hands it and the subscribed events to Gateway.SendData. A single static lock serializes
 * all sends across every command instance, while the static _isLock flag lets a CANCEL skip that
 * lock when another send is in progress. Static SessionId and TrainigMode hold process-wide
 * session defaults set by SetSessionParam.
 */
using MX.Models.CommandsStruct.GeneralCommands;
using MX.Models.CommandsStruct.SessionCommands;
using System;
using System.Reflection;
using System.Threading.Tasks;
using MX.Models.CommandsStruct;

namespace MX.Commands
{
    public abstract class MxCommands
    {
        /// <summary>
        /// Static, so only one command at a time talks to Gateway across all instances and threads.
        /// </summary>
        private static readonly Object _lock = new Object();
        /// <summary>
        /// True while a send holds _lock; the cancel path in SendCommand reads it without taking
        /// the lock.
        /// </summary>
        private static bool _isLock = false;

        bool valid = false;
        private string Error;
        /// <summary>
        /// Set only for the duration of STATUS.try2FixHour and forwarded only by the locked
        /// synchronous path.
        /// </summary>
        internal bool try2Fixhour = false;

        private static int SessionId { get; set; }
        private static bool TrainigMode { get; set; }
        public Transaction RequestModel { get; set; }
        public Response Response { get; protected set; }
        public event OnResponse onResponseEvent;
        public event echo onMessageProgressEvent;
        public event Action onEnableCancel;
        public event Action onDisableCancel;
        public bool IsCancelDismised = false;

        internal static string GetTrainigMode()
        {
            return TrainigMode ? "1" : "0";
        }

        internal static string GetSessionId()
        {
            // Pre-increments, so after SetSessionParam(3, …) the first call returns "300001" and
            // the next "300002".
            SessionId++;
            return SessionId.ToString();
        }

        public static void SetSessionParam(int MasterSessionId, bool IsTraningMode)
        {
            // MasterSessionId values above 21474 push the product past the int range.
            SessionId = (MasterSessionId * Convert.ToInt32("100000"));
            TrainigMode = IsTraningMode;
        }

        public class Parameter
        {
            public string Value { get; set; }
            public bool IsRequierd { get; set; }

            public Parameter(bool _Requierd)
            { IsRequierd = _Requierd; }
        }

        /// <summary>
        /// For each reflected field of this instance that holds a Parameter marked required with a
        /// null or empty Value, the field name is appended to Error and the result turns false.
        /// Error is reset on every call, an empty array returns true, and fields that are null or
        /// not a Parameter are skipped.
        /// </summary>
        protected bool ChackValid(FieldInfo[] fields)
        {
            valid = true;
            Error = "The requierd fields is Empty: ";
            foreach (FieldInfo f in fields)
            {
                object value = f.GetValue(this);
                if (value is Parameter)
                {
                    if (((Parameter)value).IsRequierd)
                    {
                        if (string.IsNullOrEmpty(((Parameter)value).Value))
                        {
                            Error += f.Name + " ";
                            valid = false;
                        }

                    }
                }
            }
            return valid;
        }

        public virtual Response SendCommand()
        {
            // Compared with CommandConst.Cancel, so only a model whose COMMAND is "CANCEL" can
            // take the bypass.
            bool isCancelCommand = RequestModel.COMMAND == CommandConst.Cancel;

            if (Gateway.IsConnected())
            {
                // Taking _lock here would wait behind the running command, so the cancel is sent
                // at once with the fourth argument true.
                if (isCancelCommand && _isLock)
                { //cancel can be send because initial task is still in progress and may not sent to the device
                    Response = Gateway.SendData(RequestModel, onResponseEvent, onMessageProgressEvent, true, onEnableCancel, onDisableCancel, false, false);
                }
                else
                {
                    lock (_lock)
                    {
                        _isLock = true;
                        Response = Gateway.SendData(RequestModel, onResponseEvent, onMessageProgressEvent, false, onEnableCancel, onDisableCancel, false, try2Fixhour);
                        _isLock = false;
                    }
                }


                // a stamdart procedure that must be after cancelation - because of clib protocol rules
                if (Response != null && Response.IsCancelSucceed)
                    new Ping(0, false).SendCommandAsyncNoEcho();//fireAndForget
            }
            else
            {
                // When not connected, no send is attempted and a local response with RESULT_CODE
                // "9999" is stored and returned.
                Response = new Response() { RESULT_CODE = "9999", POS_TEXT = "Terminal is DisConnected" };

            }
            return Response;

        }

        /// <summary>
        /// Runs the send on a new task under the same lock; the callback runs while the lock is
        /// still held, so other sends wait until it returns. Unlike SendCommand, it skips the
        /// connection check and does not store Response.
        /// </summary>
        public virtual void SendCommandAsync(OnResponse onComplitedResponse)
        {
            Task t = new Task(() =>
             {
                 lock (_lock)
                 {
                     _isLock = true;
                     onComplitedResponse(Gateway.SendData(RequestModel, onResponseEvent, onMessageProgressEvent, false, onEnableCancel, onDisableCancel, false, false));
                     _isLock = false;
                 }
             });
            t.Start();
        }

        /// <summary>
        /// Fire-and-forget variant that stores the result in Response; the caller gets no signal
        /// when it is set.
        /// </summary>
        public virtual void SendCommandAsync()
        {
            Task t = new Task(() =>
              {
                  lock (_lock)
                  {
                      _isLock = true;
                      Response=Gateway.SendData(RequestModel, onResponseEvent, onMessageProgressEvent, false, onEnableCancel, onDisableCancel, false, false);
                      _isLock = false;
                  }
              });
            t.Start();

        }

        /// <summary>
        /// Sends with no events or cancel hooks attached and the seventh argument true; SendCommand
        /// uses it after a successful cancel.
        /// </summary>
        public virtual void SendCommandAsyncNoEcho()
        {
            new Task(() =>
              {
                  lock (_lock)
                  {
                      _isLock = true;
                      Response = Gateway.SendData(RequestModel, null, null, false, null, null, true, false);
                      _isLock = false;
                  }
              }).Start();

        }
    }

}
