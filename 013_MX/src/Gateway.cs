/*
 * Connects to a payment terminal over TCP, sends it XML commands and waits for its stream of XML
 * event messages until a COMPLETED event, an error or a timeout ends the exchange. The static
 * constructor loads settings through ReloadParams and then keys from SecDB through ReloadKeys.
 * Connect and ReConnect open the TcpCl link, and SendData serializes a request, signs it with
 * CalcMAC, sends it and waits on a ManualResetEvent. Each incoming message reaches
 * OnResponseCallback, which parses it with fromXML, checks its MAC and event time, and stores it
 * in shared static fields under Response_lock before signalling the waiting sender. All calls
 * share these fields, so one exchange is in flight at a time; the exception is a cancel sent
 * mid-operation, which returns without waiting.
 */
using MX.Models;
using MX.Models.CommandsStruct;
using MX.Infra;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace MX
{
    public static class Gateway
    {
        /// <summary>
        /// Guards the connect, disconnect and reconnect steps in IsConnected, ReConnect and
        /// Disconnect, so the isconnect flag and the socket change together.
        /// </summary>
        private static readonly Object PinPadConnectionStatus_Lock = new Object();
        /// <summary>
        /// Guards the shared response fields between OnResponseCallback and the typed SendData
        /// loop. The string SendData overload reads and resets the same fields without taking this
        /// lock.
        /// </summary>
        private static readonly Object Response_lock = new Object();
        /// <summary>
        /// Placeholder put in the MAC element before signing. SendData cuts this text out, so the
        /// signed XML holds an empty MAC element.
        /// </summary>
        private const string DUMMY = "DUMMY";
        public static pinPadlModel TerminaModel { get; private set; }
        /// <summary>
        /// Always set to "TCPIP" by ReloadParams.
        /// </summary>
        public static string pinPadConnection { get; private set; }
        /// <summary>
        /// Time of the newest accepted incoming event. Only IsNewTime writes it, so it keeps its
        /// value across commands and reconnects; it starts at DateTime.MinValue.
        /// </summary>
        private static DateTime LastEventTime;
      
        /// <summary>
        /// Raised with the XML of each outgoing request unless the caller turns echo off.
        /// </summary>
        public static event echo SendBackTerminalRequest;
        //חזרה של כל הנתונים שהגיעו מהמסוף 
        public static event echo SendBackTerminalResponse;
        /// <summary>
        /// Tells whether a cancel may be sent now. SendData turns it on or off as terminal events
        /// arrive and clears it when an exchange ends.
        /// </summary>
        internal static bool AllowCancelInOperation { get; set; }
        /// <summary>
        /// When true, GetTimeStump adds one hour to the UTC time it stamps on signed requests.
        /// </summary>
        internal static bool isDayLightSavingSwitchDate = false;


        #region Params

        /// <summary>
        /// מפתח טראנספורט מרכזי למסוף
        /// </summary>
        public static string KTK { get; private set; }
        /// <summary>
        /// מפתח MAC
        /// </summary>
        public static string MACkey { get; private set; }
        /// <summary>
        /// File name of the security store opened by ReloadKeys and SetKTK; its value comes from
        /// MxParams.
        /// </summary>
        private static string securityFileDB { get; set; }
        public static string hostIp { get; internal set; }
        /// <summary>
        /// פורט התקשרות עם המסוף
        /// </summary>
        public static int hostPort { get; internal set; }
        /// <summary>
        /// האם לכתוב לוג תוכנה
        /// </summary>
        internal static bool isLog { get; set; }
        /// <summary>
        /// When true, OnResponseCallback skips IsAuthenticated, so neither the MAC nor the event
        /// time of incoming messages is checked.
        /// </summary>
        private static bool IgnoreMac { get; set; }
        /// <summary>
        /// הגדרת נתיב לכתיבת הלוגים
        /// </summary>
        public static string LogPath { get; set; }
        /// <summary>
        /// Whether the link should be up. IsConnected reopens the socket while this is true and
        /// closes it while it is false.
        /// </summary>
        private static bool isconnect { get; set; }

        /// <summary>
        /// With IsDynamicIp on, ReConnect looks up the terminal's current address from
        /// PysicalAddress once. It then sets DynamicIpCheckedOk, so later reconnects use hostIp
        /// directly; ReloadParams clears the flag again.
        /// </summary>
        static public bool IsDynamicIp = false;
        static public string PysicalAddress = String.Empty;
        static public bool DynamicIpCheckedOk = false;

        #endregion

        #region General
        /// <summary>
        /// Created lazily by log and disposed by Disconnect.
        /// </summary>
        static Mylog mylog;
        /// <summary>
        /// Socket wrapper; the messages it receives come back through OnResponseCallback.
        /// </summary>
        static TcpCl _inner;
        /// <summary>
        /// Raw XML of the last message, or the exception text if handling that message threw.
        /// </summary>
        static string _responseXMLData;
        /// <summary>
        /// Event name of the last message or an error text. "ERROR: Timeout." serves as a sentinel
        /// meaning no message has arrived since the last reset.
        /// </summary>
        static String _label;
        private static bool _isError;
        /// <summary>
        /// Set when an event is COMPLETED, which lets the wait loop end.
        /// </summary>
        private static bool _isComplited;
        /// <summary>
        /// Set by the callback for any non-empty message. The local variables of the same name in
        /// SendData are separate and control their own loops.
        /// </summary>
        static bool _isReceivedData;
        static Response _response;
        /// <summary>
        /// Manual-reset event: OnResponseCallback sets it for each message, and the sender resets
        /// it before waiting again. An event left set would end the next wait at once.
        /// </summary>
        private static ManualResetEvent _waitHandle;
        /// <summary>
        /// Wait limit of 600 seconds, used instead of the command timeout while the last message
        /// was a DOWNLOADING event.
        /// </summary>
        private static TimeSpan downloadingTs = new TimeSpan(0, 0, 600);
        private static bool _isDownLoading = false;

        /// <summary>
        /// Loads settings before creating the TcpCl, so hostIp, hostPort and the keys are in place
        /// for the first connect. The response callback is bound here once, and _inner is not
        /// reassigned anywhere in this class.
        /// </summary>
        static Gateway()
        {
            ReloadParams();
            _inner = new TcpCl(OnResponseCallback);
            _waitHandle = new ManualResetEvent(false);
        }
        /// <summary>
        /// טוען הגדרות התוכנה מחדש 
        /// </summary>
        public static void ReloadParams()
        {
            // The MxParams values map onto the static settings. GeneralInfo.TcpIpAddress and
            // GeneralInfo.Path, when set, override the stored address and log path.
            using (MxParams m = new MxParams())
            {
                Transaction.DefaultTimeout = m.TimeOut;
                // The connection type is forced to "TCPIP", both here and on the MxParams
                // instance.
                Gateway.pinPadConnection = m.PinPadConnection = "TCPIP";
                Gateway.hostPort = m.Port;

                if (string.IsNullOrWhiteSpace(GeneralInfo.TcpIpAddress))
                    Gateway.hostIp = m.Addres;
                else
                    Gateway.hostIp = GeneralInfo.TcpIpAddress;

                Gateway.IsDynamicIp = m.IsDHCP;
                Gateway.PysicalAddress = m.PhysicalMacAddress;
                // Cleared so the next ReConnect repeats the dynamic address lookup.
                Gateway.DynamicIpCheckedOk = false;
                Gateway.isLog = m.IsLog;
                Gateway.IgnoreMac = m.IgnoreMACResponse;
                Gateway.securityFileDB = m.SecurityFileDB;
                // Both keys are emptied before ReloadKeys runs. If the security file does not
                // exist they stay empty, and CalcMAC then signs with an empty key.
                Gateway.KTK = "";
                Gateway.MACkey = "";
                if (string.IsNullOrWhiteSpace(GeneralInfo.Path))
                    Gateway.LogPath = m.LogPath;
                else
                    Gateway.LogPath = GeneralInfo.Path;
                Gateway.TerminaModel = m.PinPadModel;
            }
            Gateway.ReloadKeys();
        }
        /// <summary>
        /// טוען את המפתחות מחדש
        /// </summary>            
        public static void ReloadKeys()
        {
            // Opens the store under GeneralInfo.Path, not LogPath. Both keys are replaced only if
            // the store exists; otherwise the current keys are kept.
            using (SecDB s = new SecDB(GeneralInfo.Path, Gateway.securityFileDB))
                if (s.IsExist)
                {
                    Gateway.KTK = s.KTK;
                    Gateway.MACkey = s.MACkey;
                }
        }

        /// <summary>
        /// Runs for each message the TcpCl delivers. Under Response_lock it stores the raw text,
        /// parses it with fromXML, sets the completion, downloading and error flags, and finally
        /// sets the wait handle. Null or empty data changes nothing but still sets the handle. A
        /// waiting SendData then wakes with the label still at its timeout sentinel and treats the
        /// wake-up as a timeout.
        /// </summary>
        private static void OnResponseCallback(string data = "")
        {
            lock (Response_lock)
            {
                if (data != null)
                    if (data != "")
                    {
                        _responseXMLData = data;
                        _isReceivedData = true;
                        // Any new message ends the long download wait; only another DOWNLOADING
                        // event turns it on again.
                        _isDownLoading = false;
                        try
                        {
                            _response = fromXML(data);
                            if (_response != null)
                            {
                                _label = _response.EVENT;
                                if (_response.EVENT == "COMPLETED")
                                    _isComplited = true;
                                if (_response.EVENT == "DOWNLOADING")
                                    _isDownLoading = true;
                                // IsAuthenticated checks both the order of event times and the
                                // MAC. A failure keeps the parsed _response but marks the message
                                // as an error, so SendData stops and returns that response.
                                if (!IgnoreMac)
                                    if (!IsAuthenticated(_response, data))
                                    {
                                        _isError = true;
                                        _label = "ERROR: Incomming message authentication failed. ";
                                    }
                            }
                            else
                            {
                                // fromXML returns null when deserialization fails.
                                _isError = true;
                                _label = "ERROR: Invalid incomming message.";
                            }
                        }
                        catch (Exception ex)
                        {
                            // A throw here leaves no response, for example a Base64 field in
                            // fromXML that is not valid Base64. The raw data becomes the label and
                            // the exception text replaces _responseXMLData; SendData then logs and
                            // echoes both.
                            _response = null;
                            _isError = true;
                            _label = data;
                            _responseXMLData = ex.ToString();
                        }
                    }
                // Reached for empty input and after errors too, so the sender is woken on every
                // call.
                _waitHandle.Set();
            }
        }

        /// <summary>
        /// Check the connction with the terminal 
        /// </summary>
        public static bool IsConnected()
        {
            // isconnect records whether the link is wanted. While it is true, a dropped socket is
            // reopened here, such as the one SendData closes at the end of each exchange. While it
            // is false, any open socket is closed. The flag itself changes only when a reconnect
            // is tried.
            lock (Gateway.PinPadConnectionStatus_Lock)
            {
                if (Gateway.isconnect)
                {
                    if (!_inner.Connected)
                        Gateway.isconnect = _inner.Connect(hostIp, hostPort);
                }
                else
                {
                    if (_inner.Connected)
                        _inner.Disconnect();
                }
            }
            return Gateway.isconnect;
        }
        /// <summary>
        /// Connct to the termianl
        /// default port is 5015
        /// </summary>
        public static bool Connect(string HostIP = "", int HostPort = 0, bool IsLog = false, int Timeout = 10)
        {
            if (!string.IsNullOrWhiteSpace(GeneralInfo.TcpIpAddress))
                hostIp = GeneralInfo.TcpIpAddress;
            if (!String.IsNullOrEmpty(HostIP) && HostIP != "000.000.000.000")
            {
                hostIp = HostIP;
                // Port, log flag and timeout are taken from the arguments only when an address is
                // passed. A port of 0 keeps the current port and falls back to 5015 only if that
                // is also 0. Example: passing just an address while hostPort is 0 ends on port
                // 5015.
                if (HostPort > 0)
                    Gateway.hostPort = HostPort;
                if (Gateway.hostPort == 0)
                    Gateway.hostPort = 5015;
                Gateway.isLog = IsLog;
                Transaction.DefaultTimeout = Timeout;
            }
          
            // Keys are reloaded before connecting, so MACs on this link use the stored keys.
            Gateway.ReloadKeys();
            Gateway.ReConnect();
            return Gateway.isconnect;
        }

        /// <summary>
        /// הפעלה מחודשת של התקשרות עם המסוף 
        /// </summary>
        /// <returns>האם ההתקשרות הצליחה</returns>
        public static bool ReConnect()
        {
            // Any existing socket is dropped first and isconnect is cleared, so a failed attempt
            // leaves the gateway marked as not connected.
            lock (Gateway.PinPadConnectionStatus_Lock)
            {
                var inf = new GeneralInfo(1);
                log("Load MX.DLL ver : " + inf.GetVersion());
                log("Terminal Model  : " + Gateway.TerminaModel.ToString());

                if (_inner.Connected)
                {
                    log("Try to disconnect first..");
                    _inner.Disconnect();
                }
                isconnect = false;
                if (Gateway.hostIp != "000.000.000.000")
                {
                    // The address lookup runs once per settings load. When it yields a different
                    // address and the connect succeeds, the new address is kept in hostIp. It is
                    // also written to MxParams, with the physical address refreshed, or to
                    // GeneralInfo.TcpIpAddress if that override is set. On the other path, a
                    // LockUp check of hostIp must pass before the socket opens; if the check
                    // fails, isconnect stays false.
                    if (!Gateway.DynamicIpCheckedOk && Gateway.IsDynamicIp)
                    {
                        var newIp = CommonInfra.ipArp.GetNewIPfromMac(Gateway.PysicalAddress, Gateway.hostIp);
                        Gateway.isconnect = _inner.Connect(newIp, Gateway.hostPort);
                        if (Gateway.isconnect && newIp != Gateway.hostIp)
                        {
                            Gateway.hostIp = newIp;
                            if (string.IsNullOrWhiteSpace(GeneralInfo.TcpIpAddress))
                                Gateway.saveNewDynamicIp(newIp, true);
                            else
                                GeneralInfo.TcpIpAddress = Gateway.hostIp;

                        }
                        if (Gateway.isconnect)
                            Gateway.DynamicIpCheckedOk = true;
                    }
                    else
                        if (new LockUp(hostIp, 5013).CheckIP(hostIp, 10))
                        Gateway.isconnect = _inner.Connect(Gateway.hostIp, Gateway.hostPort);

                }
                // Success or failure is only logged here; callers read the returned flag.
                if (isconnect)
                    log("Connect         : " + hostIp + " " + Gateway.hostPort + " Connected.  General Timeout:" + Transaction.DefaultTimeout);
                else
                    log("Connect         : " + hostIp + " " + Gateway.hostPort + " Failed to connect !!  General Timeout:" + Transaction.DefaultTimeout);
            }

            return Gateway.isconnect;
        }

        /// <summary>
        /// Writes the found address into an MxParams instance as a TCPIP, DHCP entry. With
        /// UpDateMac set, the physical address is refreshed from CommonInfra.ipArp for the new
        /// address.
        /// </summary>
        public static void saveNewDynamicIp(string newIP, bool UpDateMac = false)
        {
            using (MxParams m = new MxParams())
            {
                m.PinPadConnection = "TCPIP";
                m.Addres = newIP;
                m.IsDHCP = true;
                if (UpDateMac)
                    m.PhysicalMacAddress = CommonInfra.ipArp.GetMACAddress(newIP);
            }

        }

        /// <summary>
        /// Disconnect the terminal
        /// </summary>
        public static bool Disconnect()
        {
            // Returns the socket's state after closing, so false means the disconnect took effect.
            // It also closes the log, which log reopens at LogPath on its next use.
            lock (Gateway.PinPadConnectionStatus_Lock)
            {
                if (_inner.Connected)
                    _inner.Disconnect();
                Gateway.isconnect = _inner.Connected;
                if (Gateway.mylog != null)
                {
                    Gateway.log("Disconnect " + Gateway.isconnect);
                    Gateway.mylog.Dispose();
                    Gateway.mylog = null;
                }
            }
            return Gateway.isconnect;
        }
       /// <summary>
       /// The same signature is used in both directions. SendData signs the request XML with its
       /// MAC element emptied, and IsAuthenticated recomputes the MAC over an incoming message
       /// emptied the same way. Both append MACkey to the text and pass its UTF-8 bytes to
       /// Sha2.Encrypt.
       /// </summary>
       public static string CalcMAC(string reqXML)
        {
            return Sha2.Encrypt(Encoding.UTF8.GetBytes(reqXML + MACkey));
        }

        /// <summary>
        /// Change the KTK and the MAC key 
        /// </summary>
        public static void SetKTK(string KTKvalue, string MACvalue)
        {
            // KTK is stored as given. MACvalue is taken as encrypted under that KTK and is
            // decrypted with Des3 before use; an empty MACvalue clears the MAC key. Both values
            // are saved to the security store, where ReloadKeys reads them later.
            using (SecDB s = new SecDB(GeneralInfo.Path, securityFileDB))
            {
                KTK = s.KTK = KTKvalue;
                MACkey = s.MACkey = (MACvalue == "" ? "" : Des3.Decrypt(KTK, MACvalue));
                s.Save();
            }
        }

        /// <summary>
        /// Sends one typed command and blocks until the terminal reports COMPLETED, an error
        /// arrives or the wait times out. Every intermediate event goes to CallBackOnResponse and
        /// onMessagePrograss, and the cancel permission is switched through EnableCancel and
        /// DisableCancel. With isSendCancelDoringOperation set, the request is only sent; this
        /// serves a cancel issued while another SendData call is still waiting. The socket is
        /// closed after each exchange.
        /// </summary>
        internal static Response SendData(Transaction request, OnResponse CallBackOnResponse, echo onMessagePrograss,
            bool isSendCancelDoringOperation, Action EnableCancel, Action DisableCancel, bool DisableEcho = false, bool try2fixHour = false)
        {
            bool isReceivedData = false;
            // Marks a request that is itself a CANCEL; only other requests watch for a final
            // CANCEL reply below.
            bool isCancelTransaction = (request.COMMAND == "CANCEL");
            bool isCancelSucceed = false;
            // Wait per message, in seconds: the general timeout plus the request's own terminal
            // timeout. For example, 10 + 60 gives 70 seconds, and this limit restarts for every
            // intermediate message.
            TimeSpan ts = new TimeSpan(0, 0, Transaction.DefaultTimeout + request.TerminalTimeOut);
            Response response = null;
            // The result of the reconnect is not checked; the send below is attempted either way.
            if (!Gateway.IsConnected())
                Gateway.ReConnect();

            // Signing steps: the time is stamped first so the MAC covers it, then the MAC is set
            // to DUMMY and the request is serialized. Cutting the DUMMY text out leaves an empty
            // MAC element, and the MAC of that text goes into the real request, which is
            // serialized again at the next line. IsAuthenticated rebuilds the same empty-MAC form
            // on incoming data.
            if (request.IsNeedMAC)
            {
                request.TRANSACTION_TIME = Gateway.GetTimeStump(try2fixHour);
                request.MAC = DUMMY;
                var doNothing = Gateway.toXml(request);
                var i = doNothing.IndexOf(DUMMY);
                doNothing = doNothing.Substring(0, i) + doNothing.Substring(i + DUMMY.Length);
                request.MAC = Gateway.CalcMAC(doNothing);
            }
            String data = Gateway.toXml(request);
            if (isLog)
                log("Send new command " + request.GetType().Name + ":   (TimeOut:" + ts.TotalSeconds + ") " + (isSendCancelDoringOperation ? "(doring operation)" : "")
                    + Environment.NewLine + data);

            // Only a normal send sets the starting cancel permission and echoes the request.
            // DEVICE and PAYMENT commands start non-cancellable until their events allow a cancel;
            // any other group may be cancelled at once.
            if (!isSendCancelDoringOperation)
            {
                if (request.FUNCTION_GROUP == "DEVICE" || request.FUNCTION_GROUP == "PAYMENT")
                    Gateway.AllowCancelInOperation = false;
                else
                    Gateway.AllowCancelInOperation = true;
                if (!DisableEcho)
                    if (Gateway.SendBackTerminalRequest != null)
                        Gateway.SendBackTerminalRequest(data);
            }

            _inner.SendRAWData(data);
            // A mid-operation cancel returns here, before the shared fields are reset. The
            // SendData call already waiting therefore keeps its state and receives the terminal's
            // replies.
            if (isSendCancelDoringOperation) return null;

            // The shared fields are reset under the lock before waiting; the label holds the
            // timeout sentinel until a message replaces it.
            lock (Response_lock)
            {
                _response = null; ;
                response = null;
                _responseXMLData = "";
                _isError = false;
                _isComplited = false;
                _isReceivedData = false;
                _label = "ERROR: Timeout.";
                _waitHandle.Reset();


            }
            // One pass per message: each pass waits, handles what OnResponseCallback stored, and
            // then either ends or resets for the next message.
            while (!isReceivedData)
            {
                // WaitOne returns false on timeout; the longer limit applies while the last event
                // was DOWNLOADING.
                isReceivedData = _waitHandle.WaitOne(_isDownLoading ? downloadingTs : ts);
                lock (Response_lock)
                {

                    // If the sentinel is still in place, nothing arrived (a timeout, or an empty
                    // callback), and the pass is handled as an error.
                    if (_label == "ERROR: Timeout.")
                        _isError = true;
                    if (_isReceivedData && !_isError)
                    {


                        if (CallBackOnResponse != null)
                            CallBackOnResponse(_response);
                        // Cancel permission follows the terminal's events. DEVICE STARTED, PAYMENT
                        // READING_CARD and PAYMENT WAITING_FOR_PIN allow a cancel; PAYMENT
                        // STARTED, AUTHORIZING and CARD_INSERTED forbid it. Each change is passed
                        // on through EnableCancel or DisableCancel when that callback is given.
                        if (_response.FUNCTION_GROUP == "DEVICE")
                        {
                            if (_response.EVENT == "STARTED")

                            {
                                Gateway.AllowCancelInOperation = true;
                                if (EnableCancel == null) ;
                                else
                                    EnableCancel();
                            }
                        }


                        if (_response.FUNCTION_GROUP == "PAYMENT")
                        {
                            if (_response.EVENT == "STARTED")
                            {
                                Gateway.AllowCancelInOperation = false;
                                {
                                    if (DisableCancel == null) ;
                                    else
                                        DisableCancel();
                                }
                            }
                            if (_response.EVENT == "READING_CARD")
                            {
                                Gateway.AllowCancelInOperation = true;
                                {
                                    if (EnableCancel == null) ;
                                    else
                                        EnableCancel();
                                }
                            }
                            if (_response.EVENT == "WAITING_FOR_PIN")
                            {
                                Gateway.AllowCancelInOperation = true;
                                {
                                    if (EnableCancel == null) ;
                                    else
                                        EnableCancel();
                                }
                            }
                            if (_response.EVENT == "AUTHORIZING")
                            {
                                Gateway.AllowCancelInOperation = false;
                                {
                                    if (DisableCancel == null) ;
                                    else
                                        DisableCancel();
                                }
                            }

                            if (_response.EVENT == "CARD_INSERTED")
                            {
                                Gateway.AllowCancelInOperation = false;
                                {
                                    if (DisableCancel == null) ;
                                    else
                                        DisableCancel();
                                }
                            }
                        }
                        // A final CANCEL reply to a non-cancel request that is not successful sets
                        // isCancelSucceed. Below, that flag keeps the loop waiting for further
                        // messages instead of ending.
                        if (_response.COMMAND == "CANCEL" && !isCancelTransaction && _response.IsFinal)
                        {
                            if (!_response.IsSuccess)
                                isCancelSucceed = true;
                        }



                        if (onMessagePrograss != null)
                            onMessagePrograss(_response.ToString());

                        if (isLog)
                            log(_response.EVENT + " " + _response.FUNCTION_GROUP + " " + _response.COMMAND + "(" + request.COMMAND + ")"
                                + Environment.NewLine + Gateway.toXml(_response) + (_isComplited ? Environment.NewLine : ""));

                        // Raw terminal XML goes to listeners unless echo is turned off.
                        if (!DisableEcho)

                            if (SendBackTerminalResponse != null && _responseXMLData != "")
                                SendBackTerminalResponse(_responseXMLData);
                    }
                    else
                    {

                        // Error path: any error ends the loop. The label and the raw text are
                        // logged and echoed; the label holds the event, an error text, or the raw
                        // data after an exception.
                        if (_isError)
                            isReceivedData = true;
                        if (isLog)
                            log(_label + "(in " + request.COMMAND + ")"
                                + Environment.NewLine + _responseXMLData + "\n");
                        if (!DisableEcho)
                            if (Gateway.SendBackTerminalResponse != null)
                                Gateway.SendBackTerminalResponse(_label + Environment.NewLine + _responseXMLData + Environment.NewLine);
                    }
                    // The loop ends only on COMPLETED or an error. Example: STARTED, READING_CARD,
                    // then COMPLETED takes three passes, each with its own wait.
                    if (!_isComplited)
                        if (!_isError)
                            isReceivedData = false;
                    if (isCancelSucceed)
                        isReceivedData = false;
                    //save last info status
                    if (_response != null && _response.COMMAND == "STATUS" && _response.IsFinal && _response.IsSuccess)
                        saveStatusData(_response);
                    //save last ping data
                    if (_response != null && _response.COMMAND == "PING" && _response.IsFinal && _response.IsSuccess)
                        savePingData(_response);
                    // Final successful STATUS and PING replies are cached into GeneralInfo just
                    // above. The response is captured here, before the reset below can clear
                    // _response.
                    response = _response;
                    // When waiting goes on, all per-message fields and the wait handle are reset,
                    // so the next message starts from the timeout sentinel.
                    if (!isReceivedData) // OK for next command
                    {

                        _response = null; ;
                        response = null;
                        _responseXMLData = "";
                        _isError = false;
                        _isComplited = false;
                        _isReceivedData = false;
                        _label = "ERROR: Timeout.";

                        isCancelSucceed = false;
                        _waitHandle.Reset();
                    }
                }
            }
            // Only the socket is closed and isconnect stays true, so the next IsConnected call
            // reopens it. Cancel permission is cleared for the next command.
            _inner.Disconnect();
            Gateway.AllowCancelInOperation = false;

            // Holds whatever _response was when the loop ended: the COMPLETED message, a parsed
            // message that failed authentication, or null after a timeout or an unparseable
            // message.
            if (isReceivedData)

                return response; ;
            return null;
        }


        /// <summary>
        /// Timestamp in UTC, formatted as MM.dd.yyyy HH:mm:ss. With isDayLightSavingSwitchDate or
        /// force, one hour is added, so 13:05:00 UTC is sent as 14:05:00.
        /// </summary>
        private static string GetTimeStump(bool force = false)
        {


            TimeSpan ts = new TimeSpan(1, 0, 0);
            if (isDayLightSavingSwitchDate | force)
                return (DateTime.UtcNow + ts).ToString("MM.dd.yyyy HH:mm:ss");
            else
                return DateTime.UtcNow.ToString("MM.dd.yyyy HH:mm:ss");
        }

        /// <summary>
        /// Builds the device id from chain, store and lane, padded with zeros to 5, 4 and 3
        /// characters. For example, "12", "7" and "3" give "000120007003". Longer values are kept
        /// whole, since PadLeft does not cut.
        /// </summary>
        private static void savePingData(Response response)
        {
            GeneralInfo.VhqDeviceId = response.CHAIN.PadLeft(5, '0') + response.STORE.PadLeft(4, '0') + response.LANE.PadLeft(3, '0');
            GeneralInfo.Chain = response.CHAIN;
            GeneralInfo.Store = response.STORE;
            GeneralInfo.Lane = response.LANE;
            GeneralInfo.Model = response.MODEL;
        }

        /// <summary>
        /// A terminal id starting with "0" marks a test terminal; an empty id marks a normal one.
        /// </summary>
        private static void saveStatusData(Response res)
        {
            GeneralInfo.ShvaTermId = res.SHVA_TERM_ID;
            GeneralInfo.Merchant_name = res.TMS_MERCHANT_NAME;
            if (!String.IsNullOrWhiteSpace(res.SHVA_TERM_ID) && res.SHVA_TERM_ID.Substring(0, 1) == "0")
                GeneralInfo.IsTestTerminal = true;
            else
                GeneralInfo.IsTestTerminal = false;
            saveVer(res.APP_VERSION);


        }

        /// <summary>
        /// Parses the version into main + minor/100 plus a third part. Example: "FB_3_12_5" loses
        /// its "FB_" prefix, splits into 3, 12 and 5, and gives 3.12 and 5. A part that fails to
        /// parse becomes 0, and a string without '_' keeps 1.00 and 0.
        /// </summary>
        private static void saveVer(string AppVersion)
        {
            Decimal main = 1;
            Decimal minor = 0;
            Decimal minurminor = 0;

            if (!String.IsNullOrWhiteSpace(AppVersion) && AppVersion.Contains('_'))
            {
                // The 11-character prefix is cut before the "FB_" check, so for a string carrying
                // that prefix the parts are read from what follows it.
                if (AppVersion.Contains("FB_Engage_v"))
                {
                    AppVersion = AppVersion.Substring(11);
                }

                if (AppVersion.Contains("FB_"))
                {
                    AppVersion = AppVersion.Substring(3);
                }


                var s = AppVersion.Split('_');
                if (s.Length > 0)
                    Decimal.TryParse(s[0], out main);
                if (s.Length > 1)
                    Decimal.TryParse(s[1], out minor);
                if (s.Length > 2)
                    Decimal.TryParse(s[2], out minurminor);
                // This check runs on the already cut text. It applies only when "FB" is still
                // present after the prefixes are removed and the main part was read as 1.
                if (main == 1 && AppVersion.Contains("FB"))
                    main = 3;


            }
            // Example: main 1 and minor 5 give 1.05.
            GeneralInfo.PinPadMainVersion = main + minor / 100;
            GeneralInfo.PinPadMinurMinurVersion = minurminor;

        }

        /// <summary>
        /// שליחת בקשה מול המסוף 
        /// </summary>
        /// <param name="reqXml"></param>
        /// <returns>מחזיר XML מובנה של תשובת המסוף</returns>
        public static Response SendData(string reqXml)
        {
            // Free-form variant: the caller's XML is sent as is, with no MAC, no cancel callbacks
            // and no lock on the shared fields, and the socket stays open afterwards. Like the
            // typed version, it waits once per message, logging and echoing each one, until
            // COMPLETED or a failure.
            bool isReceivedData = false;
            _response = null;
            AllowCancelInOperation = false;
            TimeSpan ts = new TimeSpan(0, 0, Transaction.DefaultTimeout);
            if (!Gateway.IsConnected())
                Gateway.ReConnect();
            if (Gateway.isLog)
                Gateway.log("Free Request: " + Environment.NewLine + reqXml);
            if (Gateway.SendBackTerminalRequest != null)
                Gateway.SendBackTerminalRequest(reqXml);
            _inner.SendRAWData(reqXml);
            while (!isReceivedData)
            {
                // Fields are reset before every wait, so an error flag or timeout label cannot
                // carry over from the previous message. The label "Error:Timeout" is only shown
                // here, never compared.
                _response = null;
                _responseXMLData = "";
                _isError = false;
                _isComplited = false;
                _isReceivedData = false;
                _label = "Error:Timeout";
                _waitHandle.Reset();
                isReceivedData = _waitHandle.WaitOne(_isDownLoading ? downloadingTs : ts);
                // After a timeout _isReceivedData stays false, so that case lands in the else
                // branch and ends the loop.
                if (_isReceivedData && !_isError)
                {
                    if (Gateway.isLog)
                        Gateway.log(_response.EVENT + " " + _response.FUNCTION_GROUP + " " + _response.COMMAND
                                    + Environment.NewLine + Gateway.toXml(_response));
                    if (Gateway.SendBackTerminalResponse != null && _responseXMLData != "")
                        Gateway.SendBackTerminalResponse(_responseXMLData);
                    Gateway.AllowCancelInOperation = true;
                    //קבלת סטטוסים זמניים
                    if (!_isComplited)
                        isReceivedData = false;
                }
                else
                {
                    if (Gateway.isLog)
                        Gateway.log(_label
                                    + Environment.NewLine + _responseXMLData);
                    if (Gateway.SendBackTerminalResponse != null)
                        Gateway.SendBackTerminalResponse(_label + Environment.NewLine + _responseXMLData);
                    isReceivedData = true;
                }
                // Cancel permission is turned on after each message, whatever its event.
                Gateway.AllowCancelInOperation = true;
            }
            // Returns the last parsed message, which is null after a timeout or an unparseable
            // message.
            if (isReceivedData)
                return _response;
            return null;
        }

        /// <summary>
        /// Deserializes a terminal message and then normalizes it. Base64 fields are decoded, the
        /// discovery and authorize fixes run, settlement reports and signatures are unpacked, and
        /// IsFinal, IsSuccess, IsCancelSucceed and ResultCode are derived. Only deserialization is
        /// guarded here, so a Base64 field that fails to decode throws out to OnResponseCallback.
        /// </summary>
        private static Response fromXML(String data)
        {
            Response response = null;
            using (StringReader reader = new StringReader(data))
            {
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(Response));
                    response = (Response)ser.Deserialize(reader);
                    // RowData keeps the raw text.
                    response.RowData = data;
                }
                catch
                {
                    response = null;
                }
                if (response != null)
                {
                    // CARD_NAME arrives Base64 encoded and is replaced by its UTF-8 text.
                    if (response.TRANSACTION_DETAILS != null && !String.IsNullOrWhiteSpace(response.TRANSACTION_DETAILS.CARD_NAME))
                    {
                        byte[] bytes = Convert.FromBase64String(response.TRANSACTION_DETAILS.CARD_NAME);
                        response.TRANSACTION_DETAILS.CARD_NAME = System.Text.Encoding.UTF8.GetString(bytes);
                    }
                    // These fixes run before TERMINAL_NAME is decoded and before any GW_RESP
                    // replaces TRANSACTION_DETAILS.
                    if (response.COMMAND == "DISCOVERY" && response.TRANSACTION_DETAILS != null)
                        FixDescoveryBrand(response);
                    if (response.COMMAND == "AUTHORIZE" && response.TRANSACTION_DETAILS != null)
                        FixAutorizeErrorCode(response);
                    if (response.TRANSACTION_DETAILS != null && !String.IsNullOrWhiteSpace(response.TRANSACTION_DETAILS.TERMINAL_NAME))
                    {
                        byte[] bytes = Convert.FromBase64String(response.TRANSACTION_DETAILS.TERMINAL_NAME);
                        response.TRANSACTION_DETAILS.TERMINAL_NAME = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                    }
                    // When the length is a multiple of four, the text is turned into ASCII bytes,
                    // read back as UTF-8 and trimmed.
                    if (response.TRANSACTION_DETAILS != null && !String.IsNullOrWhiteSpace(response.TRANSACTION_DETAILS.Addendum1Settl))
                        if (response.TRANSACTION_DETAILS.Addendum1Settl.Length % 4 == 0)
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(response.TRANSACTION_DETAILS.Addendum1Settl);
                            response.TRANSACTION_DETAILS.Addendum1Settl = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                        }
                    if (response.TRANSACTION_DETAILS != null && !String.IsNullOrWhiteSpace(response.TRANSACTION_DETAILS.Addendum2Settle))
                        if (response.TRANSACTION_DETAILS.Addendum2Settle.Length % 4 == 0)
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(response.TRANSACTION_DETAILS.Addendum2Settle);
                            response.TRANSACTION_DETAILS.Addendum2Settle = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                        }
                    // Both token fields decode into DecodedCardToken. When both are present, the
                    // TRANSACTION_DETAILS token wins, because it is decoded second.
                    if (!String.IsNullOrWhiteSpace(response.CARD_TOKEN))
                    {
                        byte[] bytes = Convert.FromBase64String(response.CARD_TOKEN);
                        response.DecodedCardToken = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                    }

                    if (response.TRANSACTION_DETAILS != null && !String.IsNullOrWhiteSpace(response.TRANSACTION_DETAILS.CARD_TOKEN))
                    {
                        byte[] bytes = Convert.FromBase64String(response.TRANSACTION_DETAILS.CARD_TOKEN);
                        response.DecodedCardToken = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                    }

                    // GW_RESP holds a Base64 XML reply that rebuilds TRANSACTION_DETAILS from
                    // scratch. Processor error and MTI default to "0" and "100" unless the first
                    // TRANSACTIONS entry gives them, and a non-empty TRANS_ID marks the response
                    // successful. Values decoded or fixed above on the old TRANSACTION_DETAILS do
                    // not carry over.
                    if (!String.IsNullOrWhiteSpace(response.GW_RESP))
                    {
                        string ProcessError = "0";
                        string MTI = "100";
                        byte[] bytes = Convert.FromBase64String(response.GW_RESP);
                        response.GW_RESP = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                        if (response.TRANSACTIONS != null && response.TRANSACTIONS.Trans_details != null && response.TRANSACTIONS.Trans_details.Count > 0 && response.TRANSACTIONS.Trans_details[0].PROCESSOR_ERROR != null)
                            ProcessError = response.TRANSACTIONS.Trans_details[0].PROCESSOR_ERROR;
                        if (response.TRANSACTIONS != null && response.TRANSACTIONS.Trans_details != null && response.TRANSACTIONS.Trans_details.Count > 0 && response.TRANSACTIONS.Trans_details[0].MTI != null)
                            MTI = response.TRANSACTIONS.Trans_details[0].MTI;
                        response.TRANSACTION_DETAILS = new responseTransactionDetails();
                        response.TRANSACTION_DETAILS.CreateFromXml(response.GW_RESP);
                        response.TRANSACTION_DETAILS.PROCESSOR_ERROR = ProcessError;
                        response.TRANSACTION_DETAILS.MTI = MTI;
                        if (!String.IsNullOrWhiteSpace(response.TRANSACTION_DETAILS.TRANS_ID))
                            response.IsSuccess = true;
                    }
                    // The decoded report is split by the ApgSettlementReport helper into one XML
                    // plus a list of sub-reports, and each settled terminal gets the sub-report at
                    // its position. Any failure is swallowed and leaves just the decoded text in
                    // SETTLEMENT_REPORT.
                    if (!String.IsNullOrWhiteSpace(response.SETTLEMENT_REPORT))
                    {
                        byte[] bytes = Convert.FromBase64String(response.SETTLEMENT_REPORT);
                        response.SETTLEMENT_REPORT = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                        if (!String.IsNullOrWhiteSpace(response.SETTLEMENT_REPORT))
                        {
                            try
                            {
                                string[] SubXmls;
                                string SubXml = Models.ExternalXmlReports.ApgSettlementReport.fixShvaReport(response.SETTLEMENT_REPORT, out SubXmls);
                                response.GwSettlementReport = CommonInfra.Xml2Class<Models.ExternalXmlReports.ApgSettlementReport>.CreateFromXml(SubXml);
                                if (response.GwSettlementReport != null && response.GwSettlementReport.SettledTerminals != null)
                                {
                                    int i = 0;
                                    foreach (var item in response.GwSettlementReport.SettledTerminals.settlementTermList)
                                    {
                                        item.REPORT = SubXmls[i];
                                        i++;
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    // Each split report element is read child by child. Each child is serialized,
                    // a fixed-length head and everything from the first "</ID_" on are cut away,
                    // and the remaining Base64 is decoded and parsed like SETTLEMENT_REPORT.
                    // GwSettlementReport is overwritten per child, so the last parsed one remains.
                    // SETTLEMENT_REPORT is set after each child to the texts joined so far within
                    // the current element.
                    if (response.SPLIT_SETTLEMENT_REPORT != null)
                    {
                        List<XmlElement> splitReports = response.SPLIT_SETTLEMENT_REPORT.ToList();
                        foreach (XmlElement ssr in splitReports)
                        {
                            string apg_report = String.Empty;
                            string apg_report_concat = String.Empty;
                            foreach (object report in ssr.ChildNodes)
                            {
                                try
                                {
                                    apg_report = report.SerializeObject();
                                    int end_of_base_64 = apg_report.IndexOf("</ID_") - 48 - 8;
                                    apg_report = apg_report.Substring(48 + 8, end_of_base_64);
                                    byte[] bytes = Convert.FromBase64String(apg_report);
                                    apg_report = System.Text.Encoding.UTF8.GetString(bytes).Trim();
                                    if (!String.IsNullOrWhiteSpace(apg_report))
                                    {
                                        try
                                        {
                                            string[] SubXmls;
                                            string SubXml = Models.ExternalXmlReports.ApgSettlementReport.fixShvaReport(apg_report, out SubXmls);
                                            response.GwSettlementReport = CommonInfra.Xml2Class<Models.ExternalXmlReports.ApgSettlementReport>.CreateFromXml(SubXml);
                                            if (response.GwSettlementReport != null && response.GwSettlementReport.SettledTerminals != null)
                                            {
                                                int idx = 0;
                                                foreach (var item in response.GwSettlementReport.SettledTerminals.settlementTermList)
                                                {
                                                    item.REPORT = SubXmls[idx];
                                                    idx++;
                                                }
                                            }
                                        }
                                        catch { }
                                        apg_report_concat += apg_report;
                                    }
                                }
                                catch (Exception) { }
                                response.SETTLEMENT_REPORT = apg_report_concat;
                            }
                        }

                    }

                    // A completed DEVICE signature command carries a Base64 image. It is copied
                    // into a new Bitmap so the image stays usable after its stream is disposed,
                    // since an Image from FromStream needs its stream kept open. A decode or image
                    // failure marks the response unsuccessful, but a later AGGREGATED_CODE of "0"
                    // sets IsSuccess again.
                    if (response.FUNCTION_GROUP == "DEVICE" && response.COMMAND.Contains("SIGNATURE") && response.EVENT != null && response.EVENT == "COMPLETED"
                         && response.SIGNATURE != null && response.SIGNATURE != String.Empty)
                    {
                        try
                        {
                            byte[] SignatureBytes = Convert.FromBase64String(response.SIGNATURE);
                            using (Stream sigstream = new MemoryStream(SignatureBytes))
                            {
                                using (System.Drawing.Image source = System.Drawing.Image.FromStream(sigstream))
                                {
                                    response.SigantureImage = new System.Drawing.Bitmap(source);
                                }
                            }
                        }
                        catch
                        {
                            response.IsSuccess = false;
                        }
                    }
                    // COMPLETED makes the message final and an AGGREGATED_CODE of "0" makes it
                    // successful; both must hold for a CANCEL reply to count as a succeeded
                    // cancel.
                    if (response.EVENT == "COMPLETED")
                        response.IsFinal = true;
                    if (response.AGGREGATED_CODE == "0")
                        response.IsSuccess = true;
                    if (response.COMMAND == "CANCEL" && response.IsFinal && response.IsSuccess)
                        response.IsCancelSucceed = true;
                    if (response.TRANSACTION_DETAILS != null && response.TRANSACTION_DETAILS.RECEIPT_ARR != null &&
                        response.TRANSACTION_DETAILS.RECEIPT_ARR.RECEIPT_ARRAY != null)
                        foreach (var item in response.TRANSACTION_DETAILS.RECEIPT_ARR.RECEIPT_ARRAY)
                            item.VALUE = item.VALUE.Trim();
                    if (response.TRANSACTION_DETAILS != null && response.TRANSACTION_DETAILS.APP_VERSION != null)
                        response.TRANSACTION_DETAILS.APP_VERSION = response.TRANSACTION_DETAILS.APP_VERSION.Trim();

                    // The leading "0" lets a null or empty RESULT_CODE parse as 0, and "123"
                    // becomes "0123", which parses as 123. If parsing fails, TryParse sets res to
                    // 0, which is then cast to ResultCode.
                    int res = 999;
                    Int32.TryParse("0" + response.RESULT_CODE, out res);
                    response.ResultCode = (ResultCode)res;
                }
            }
            return response;
        }

        /// <summary>
        /// The method fix TheBrands In Description commend.
        /// issuer of terminal 01 
        /// brand 11 if empty brand and 05 = idf single brand card that doesn’t appear in any other brand abbreviation list in use in Israel.
        /// </summary>
        private static void FixDescoveryBrand(Response res)
        {
            // Only completed discoveries change, and MAIN_CLUB "12" sets BRAND to "11" outright.
            // Otherwise, for a 37-character GC_TRACK, the trimmed track is prefixed with ";". Two
            // characters (positions 37 and 20) and four characters (from position 29) are then
            // matched against the two lists. Issuer "01" with brand "05" or "00" and both matches
            // sets BRAND to "11".
            if (res.EVENT == "COMPLETED")
            {
                if (res.TRANSACTION_DETAILS.MAIN_CLUB == "12")
                    res.TRANSACTION_DETAILS.BRAND = "11";
                else
                    if (res.TRANSACTION_DETAILS.GC_TRACK.Length == 37)
                    {

                        // The added ";" shifts every position by one, so position 37 is the
                        // track's last character when trimming removed nothing.
                        string tr = ";" + res.TRANSACTION_DETAILS.GC_TRACK.Trim();

                        string issuers = ",11,14,15,18,19,21,39,53,55,56,81,82,83,85,86,95,96,22,73,44,";
                        string b = tr.Substring(37, 1) + tr.Substring(20, 1);
                        string deb = ",0645,0644,";
                        string d = tr.Substring(29, 4);
                        if (res.TRANSACTION_DETAILS.ISSUER == "01" && (res.TRANSACTION_DETAILS.BRAND == "05" || res.TRANSACTION_DETAILS.BRAND == "00"))
                            if ((issuers.Contains(b) && (deb.Contains(d))))
                                res.TRANSACTION_DETAILS.BRAND = "11";

                    }
            }
        }

        /// <summary>
        /// comands
        /// AUTHORIZE
        /// </summary>
        private static void FixAutorizeErrorCode(Response res)
        {
            // For a completed authorize, a "-001" in either error field sets both fields to "009"
            // and puts a fixed Hebrew text in PROCESSOR_ERROR_TEXT.
            if (res.EVENT == "COMPLETED")
            {

                if (res.TRANSACTION_DETAILS.ASH_ERROR_CODES == "-001" || res.TRANSACTION_DETAILS.PROCESSOR_ERROR == "-001")
                {
                    res.TRANSACTION_DETAILS.ASH_ERROR_CODES = res.TRANSACTION_DETAILS.PROCESSOR_ERROR = "009";
                    res.TRANSACTION_DETAILS.PROCESSOR_ERROR_TEXT = "נדחה בשל מה שנראה כתקלת תקשורת";
                }

            }
        }


        /// <summary>
        /// Serializes with indentation and without namespaces or an XML declaration. Signing in
        /// SendData relies on two calls for the same object giving identical text apart from the
        /// MAC. A serialization failure returns the exception text instead of XML.
        /// </summary>
        private static string toXml(Object value)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

            Type type = value.GetType();
            XmlSerializer ser = new XmlSerializer(type);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            using (StringWriter stringwriter = new StringWriter())
            {
                using (var writer = XmlWriter.Create(stringwriter, settings))
                {

                    try
                    {
                        ser.Serialize(writer, value, ns);
                        return stringwriter.ToString();
                    }
                    catch (Exception ex)
                    {

                        return ex.ToString();
                    }

                }
            }
        }

        #endregion
        #region mylog

        /// <summary>
        /// Writes only when logging is on and the message is not empty. The log opens lazily at
        /// LogPath, and every line passes through MaskPci first.
        /// </summary>
        internal static void log(String message)
        {

            if (Gateway.isLog)
                if (message != null)
                    if (message != String.Empty)
                    {
                        if (Gateway.mylog == null)
                            Gateway.mylog = new Mylog(Gateway.LogPath);
                        Gateway.mylog.Writeline (MaskPci(message));
                    }
        }

        /// <summary>
        /// set the directory for logging 
        /// </summary>
        /// <param name="logPath"></param>
        public static void SetLogPath(string logPath)
        {
            // Replaces the current log but leaves LogPath unchanged, so after Disconnect closes
            // this log, the next one opens at LogPath again.
            Gateway.mylog = new Mylog(logPath);
        }
        /// <summary>
        /// מסך כניסות
        /// </summary>
        /// <param name="message"></param> נתוני כניסה
        /// <returns></returns> מחזיר הודעה ממוסכמת
        private static string MaskPci(string message)
        {
            // For each listed command, the text between the first opening tag and the first
            // closing tag is replaced by a fixed number of stars, whatever its length; for
            // example, a 16-digit PAN becomes 19 stars. Both tags must be found and the opening
            // tag must not sit at index 0; otherwise the text is left as it is.
            if (message.Contains("<COMMAND>CARD_DATA</COMMAND>"))
            {
                int eind = message.IndexOf("</DATA>");
                int sind = message.IndexOf("<DATA>");
                if (sind > 0 && eind > 0)
                    message = message.Substring(0, sind) + "<DATA>" + "".PadLeft(37, '*') + message.Substring(eind);
            }
            if (message.Contains("<COMMAND>LOYALTY</COMMAND>"))
            {
                int eind = message.IndexOf("</DATA>");
                int sind = message.IndexOf("<DATA>");
                if (sind > 0 && eind > 0)
                    message = message.Substring(0, sind) + "<DATA>" + "".PadLeft(37, '*') + message.Substring(eind);
            }
            if (message.Contains("<COMMAND>PAN</COMMAND>"))
            {
                int eind = message.IndexOf("</PAN>");
                int sind = message.IndexOf("<PAN>");
                if (sind > 0 && eind > 0)
                    message = message.Substring(0, sind) + "<PAN>" + "".PadLeft(19, '*') + message.Substring(eind);
            }
            if (message.Contains("<COMMAND>DISCOVERY</COMMAND>"))
            {
                int eind = message.IndexOf("</FULL_PAN>");
                int sind = message.IndexOf("<FULL_PAN>");
                if (sind > 0 && eind > 0)
                    message = message.Substring(0, sind) + "<FULL_PAN>" + "".PadLeft(19, '*') + message.Substring(eind);
            }
            if (message.Contains("<COMMAND>AUTHORIZE</COMMAND>"))
            {
                int eind = message.IndexOf("</FULL_PAN>");
                int sind = message.IndexOf("<FULL_PAN>");
                if (sind > 0 && eind > 0)
                    message = message.Substring(0, sind) + "<FULL_PAN>" + "".PadLeft(19, '*') + message.Substring(eind);
            }
            if (message.Contains("<COMMAND>LAST_AUTH</COMMAND>"))
            {
                int eind = message.IndexOf("</FULL_PAN>");
                int sind = message.IndexOf("<FULL_PAN>");
                if (sind > 0 && eind > 0)
                    message = message.Substring(0, sind) + "<FULL_PAN>" + "".PadLeft(19, '*') + message.Substring(eind);
            }
            // PAN commands get three passes, masking PAN, EXPIRY and CVV in turn.
            if (message.Contains("<COMMAND>PAN</COMMAND>"))
            {
                int eind = message.IndexOf("</EXPIRY>");
                int sind = message.IndexOf("<EXPIRY>");
                if (sind > 0 && eind > 0)
                    message = message.Substring(0, sind) + "<EXPIRY>" + "".PadLeft(4, '*') + message.Substring(eind);
            }
            if (message.Contains("<COMMAND>PAN</COMMAND>"))
            {
                int eind = message.IndexOf("</CVV>");
                int sind = message.IndexOf("<CVV>");
                if (sind > 0 && eind > 0)
                    message = message.Substring(0, sind) + "<CVV>" + "".PadLeft(3, '*') + message.Substring(eind);
            }
            return message;
        }

        /// <summary>
        /// Accepts an incoming message only if its EVENT_TIME is not older than the last accepted
        /// one; CANCEL replies and messages without a time skip this check. When the message needs
        /// a MAC, it must also equal CalcMAC over the raw text with the MAC element emptied. The
        /// check fails if "&lt;MAC&gt;value&lt;/MAC&gt;" is not found or sits at index 0.
        /// </summary>
        private static bool IsAuthenticated(Response response, String data)
        {
            bool isAuthenticated = true;
            if (response.COMMAND != "CANCEL" && response.EVENT_TIME != null)
                if (!IsNewTime(response.EVENT_TIME))
                    isAuthenticated = false;
            if (response.IsNeedMAC && isAuthenticated)
            {
                string respMACelement = "<MAC>" + response.MAC + "</MAC>";
                int i = data.IndexOf(respMACelement);
                if (i > 0)
                {
                    // Emptying the element this way reproduces the form SendData signs, so the
                    // same key on both ends yields the same value.
                    var temp = data.Substring(0, i) + "<MAC></MAC>" + data.Substring(i + respMACelement.Length);
                    String str = Gateway.CalcMAC(temp);
                    if (response.MAC != str)
                        isAuthenticated = false;
                }
                else isAuthenticated = false;
            }
            return isAuthenticated;
        }
        /// <summary>
        /// Check for Authentic nessage pinpad, the messages doesn’t Came from an unknown sourc
        /// </summary>
        /// <param name="stringtime"></param>
        private static bool IsNewTime(String stringtime)
        {
            // Parses EVENT_TIME as M.d.yyyy H:m:s and accepts it when it is equal to or later than
            // LastEventTime, which then takes its value. An unparsable time becomes
            // DateTime.MinValue, so it is accepted only while LastEventTime is still MinValue.
            // Example: after 10:00:05, a message stamped 10:00:04 is rejected.
            bool IsNewTime = false;
            TimeSpan ans;
            DateTime msgtime;
            DateTime.TryParseExact(stringtime, "M.d.yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out msgtime);
            try
            {
                ans = msgtime - Gateway.LastEventTime;
                if (ans.TotalSeconds >= 0)
                {
                    IsNewTime = true;
                    Gateway.LastEventTime = msgtime;
                }
            }
            catch
            {
                IsNewTime = false;
            }
            return IsNewTime;
        }



        /// <summary>
        /// Extension method, which the static class allows; fromXML uses it on the child nodes of
        /// split settlement reports. A null input yields an empty string; otherwise the
        /// XmlSerializer output includes its XML declaration.
        /// </summary>
        public static string SerializeObject<T>(this T toSerialize)
        {
            string result = string.Empty;
            if (toSerialize != null)
            {
                XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());

                using (StringWriter textWriter = new StringWriter())
                {
                    xmlSerializer.Serialize(textWriter, toSerialize);
                    result = textWriter.ToString();
                }
            }
            return result;
        }

        #endregion
    }
}
