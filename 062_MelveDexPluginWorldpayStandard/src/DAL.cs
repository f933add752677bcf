/*
 * Sends requests to a payment terminal service over three loopback TCP connections, then waits on
 * flags that incoming messages set until the exchange ends. CommPorts owns one TcpClient and its
 * stream, writes length-prefixed text, and runs a background read loop that raises its event with
 * the port number and the received text. DAL creates one port each for the main, message and
 * secondary settings, and all three report to OnPortEventReceived. That handler sorts messages by
 * port and content into progress updates, receipts, connection status and completion flags. Each
 * Handle method resets the flags, starts the listeners, sends, and polls until ProcessEnded is set
 * or the configured timeout passes; OpenConnection must run first because it creates the ports.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using static MelveDex.Domain.EFT.EFTException;
using TCPClient = System.Net.Sockets.TcpClient;

namespace MelveDex.Plugin.Worldpay.Standard
{
    /// <summary>
    /// One TCP connection and its listener: the read loops and the sender share tcpClient and
    /// nStream, so ConnectSocketPort must be called before SendMessageString or either Start
    /// method.
    /// </summary>
    internal class CommPorts
    {
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Set by a running read loop and cleared in its finally block, so a Start call made while
        /// a loop is active returns at once.
        /// </summary>
        private bool ThreadActive;
        private string LocalIPAddress { get; set; }
        private int LocalMessagePort { get; set; }
        /// <summary>
        /// Handlers get the port number along with the text, which lets one shared handler tell the
        /// three connections apart.
        /// </summary>
        private event EventOnMessagePort portEvent;
        private TCPClient tcpClient;
        private NetworkStream nStream;

        public CommPorts(string localIPAddress, int localMessagePort, EventOnMessagePort eventOnPort, Logger logger, EAManagement eam)
        {
            _pluginLogger = eam.PluginLogger;
            LocalIPAddress = localIPAddress;
            LocalMessagePort = localMessagePort;
            portEvent -= eventOnPort;
            portEvent += eventOnPort;
        }

        public void ConnectSocketPort()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{this}.ConnectSocketPort() - Initiate TCP Client - Initiate Stream Reader");
            // The TcpClient(host, port) constructor connects synchronously and throws a
            // SocketException when nothing is listening; the stream taken here is used by both
            // read loops and the sender.
            tcpClient = new TCPClient(LocalIPAddress, LocalMessagePort);
            nStream = tcpClient.GetStream();
        }

        public void CloseSocketPort(EventOnMessagePort eventOnPort)
        {
            // A port that was never connected skips the close calls but is still unsubscribed and
            // nulled, so a later ConnectSocketPort starts from a clean state.
            if (tcpClient != null)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, $"{this}.CloseSocketPort() - Close Stream Reader");
                nStream.Close();
                tcpClient.Close();
                nStream.Dispose();
                tcpClient.Dispose();
            }

            portEvent -= eventOnPort;
            nStream = null;
            tcpClient = null;
        }

        public async Task SendMessageString(string messageString)
        {
            try
            {
                var stream = tcpClient.GetStream();
                // Frames the text as its character count, a newline, then the text, so "abc" goes
                // out as "3\nabc"; the count is of UTF-16 characters and equals the UTF-8 byte
                // count only when all characters are ASCII.
                var requestMessageWithPrefix = $"{messageString.Length}\n{messageString}";
                var sendBytes = System.Text.Encoding.UTF8.GetBytes(requestMessageWithPrefix);
                // If the stream cannot be written, the method returns without sending, logging or
                // throwing.
                if (stream.CanWrite)
                {
                    _pluginLogger.Log(LoggingLevel.INFO, ToString() + $".SendMessageString() - Sending: [{requestMessageWithPrefix}]");
                    await Task.Run(() =>
                    {
                        stream.Write(sendBytes, 0, sendBytes.Length);
                    });
                }
            }
            catch (Exception e)
            {
                // Any failure, including a call made before ConnectSocketPort while tcpClient is
                // still null, is logged and rethrown as a communication failure that wraps the
                // original exception.
                _pluginLogger.Log(LoggingLevel.ERROR, ToString() + $".SendMessageString(). Could not send message on port { LocalMessagePort}, message =[{ e.Message}]");
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, $"Could not communicate with the terminal", e);
            }
        }

        /// <summary>
        /// Starts a fire-and-forget loop that hands whatever one Read returns to the event as a
        /// single message, polling without pause while no data is waiting, and stopping once the
        /// client no longer reports Connected; since the Task is not returned, an exception
        /// rethrown inside it does not reach the caller.
        /// </summary>
        public void StartBulkListeningOnPort()
        {
            if (ThreadActive)
                return;
            
            Task.Run(() => {
                try
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"{this}.StartBulkListeningOnPort()");
                    ThreadActive = true;

                    while (tcpClient.Connected)
                    {
                        if (nStream.CanRead && nStream.DataAvailable)
                        {
                            // The buffer is sized to the socket's receive buffer, so one event
                            // carries exactly what one Read returned, whether that is part of a
                            // message or several messages together.
                            var data = new byte[tcpClient.ReceiveBufferSize];
                            var bytesRead = nStream.Read(data, 0, tcpClient.ReceiveBufferSize);
                            // Only the bytes actually read are decoded; a single trailing newline
                            // is cut off and any text before it is kept.
                            var msgLine = System.Text.Encoding.UTF8.GetString(data, 0, bytesRead);
                            var lastNewline = msgLine.LastIndexOf('\n');
                            // For example "A\nB\n" becomes "A\nB", while "A\n\n" loses only its
                            // final newline.
                            if (lastNewline >= 0 && lastNewline == msgLine.Length - 1)
                            {
                                msgLine = msgLine.Substring(0, lastNewline);
                            }
                            // A read that held only a newline becomes empty and raises no event.
                            if (msgLine.Length > 0)
                            {
                                _pluginLogger.Log(LoggingLevel.DEBUG, ToString() + $".Received: [{msgLine}]");
                                // The handler runs on this background thread, so DAL's flags are
                                // written here while its wait loop reads them on another thread.
                                portEvent(LocalMessagePort, msgLine);
                            }
                        }
                    }
                    _pluginLogger.Log(LoggingLevel.INFO, ToString() + ".Stopped listening on port");
                }
                catch (Exception e)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, ToString() + $".StartBulkListeningOnPort().ERROR: {LocalIPAddress}");
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, $"Could not communicate with the terminal", e);
                }
                finally
                {
                    ThreadActive = false;
                }
            });
        }

        /// <summary>
        /// Reads one byte at a time and ends a message once the accumulated text contains
        /// endOfMessage; each byte is cast directly to a char, so the stream is read as single-byte
        /// text rather than decoded as UTF-8.
        /// </summary>
        public void StartByteListeningOnPort(string endOfMessage)
        {
            if (ThreadActive)
                return;
            
            Task.Run(() => {
                try
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"{this}.StartByteListeningOnPort()");
                    ThreadActive = true;

                    while (tcpClient.Connected)
                    {
                        // A new builder is made on each outer pass; when no data is waiting it
                        // stays empty, and the outer loop goes straight round again.
                        var msgLine = new System.Text.StringBuilder();
                        var letter = -1;

                        // Stops at the marker or when no more bytes are waiting, so text that
                        // arrives in several parts is raised as that many events.
                        while (nStream.CanRead && nStream.DataAvailable)
                        {
                            letter = nStream.ReadByte();
                            if (letter == -1)
                                break;
                            msgLine.Append((char)letter);

                            // The whole buffer is rebuilt and searched after every byte; with the
                            // "99=0" marker DAL passes, the text up to and including those four
                            // characters forms one message, and any later bytes start the next
                            // one.
                            if (msgLine.ToString().Contains(endOfMessage))
                                break;
                        }

                        if (msgLine.Length > 0)
                        {
                            var value = msgLine.ToString();
                            _pluginLogger.Log(LoggingLevel.INFO, ToString() + $".Received: [{value}]");
                            portEvent(LocalMessagePort, value);
                        }
                    }
                    _pluginLogger.Log(LoggingLevel.INFO, ToString() + ".Stopped listening on port");
                }
                catch (Exception e)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, ToString() + $".StartByteListeningOnPort.ERROR: {e}");
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, $"Could not communicate with the terminal", e);
                }
                finally
                {
                    ThreadActive = false;
                }
            });
        }

        public override string ToString()
        {
            return $"Service[{LocalIPAddress}].Port[{LocalMessagePort}]";
        }
    }
    /// <summary>
    /// Only one exchange can be in flight at a time, because the flags and ResponseConstructor are
    /// single fields that each Handle call replaces.
    /// </summary>
    public class DAL
    {
        /// <summary>
        /// Raised with every message that arrives on the message port, before any flag is changed.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdateEvent;
        public event ConnectionStatusChanged ConnectionStatusChanged;

        private readonly ISettingsService _ss;
        private readonly PluginLogger _pluginLogger;

        private CommPorts _receiptPort;
        private CommPorts _mainPort;
        private CommPorts _msgPort;

        /// <summary>
        /// The main completion flag: the first wait loop in SendRequestAndWaitForResult exits as
        /// soon as the port handler sets it.
        /// </summary>
        private bool ProcessEnded { get; set; }
        private bool ReportRequest { get; set; }
        /// <summary>
        /// Once CardInserted is set, waiting continues after ProcessEnded until CardRemoved or
        /// UserInputNeeded is also set, or until the deadline passes.
        /// </summary>
        private bool CardInserted { get; set; }
        private bool CardRemoved { get; set; }
        private bool ResultReturned { get; set; }
        private bool UserInputNeeded { get; set; }
        /// <summary>
        /// Set when the message port reports an invalid request; HandleMessageAsync throws it after
        /// the wait.
        /// </summary>
        private EFTException ExceptionInProcess { get; set; }
        /// <summary>
        /// Replaced on each Handle call, so receipts and results are collected into the response of
        /// the current exchange only.
        /// </summary>
        private WorldpayResponse.ResponseConstructor ResponseConstructor { get; set; }

        public DAL(ISettingsService settingsService, EAManagement eam)
        {
            _ss = settingsService;
            _pluginLogger = eam.PluginLogger;
        }

        public async Task OpenConnection(EAManagement eam)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.OpenConnection");

            await Task.Run(() =>
            {
                _mainPort = new CommPorts("127.0.0.1", _ss.GetValueInt(SettingType.MainPort), OnPortEventReceived, _pluginLogger.GetLogHandle(), eam);
                _msgPort = new CommPorts("127.0.0.1", _ss.GetValueInt(SettingType.MessagePort), OnPortEventReceived, _pluginLogger.GetLogHandle(), eam);
                _receiptPort = new CommPorts("127.0.0.1", _ss.GetValueInt(SettingType.SecondaryPort), OnPortEventReceived, _pluginLogger.GetLogHandle(), eam);
            });
            await Task.Run(() =>
            {
                _mainPort.ConnectSocketPort();
                _msgPort.ConnectSocketPort();
                _receiptPort.ConnectSocketPort();
            });
        }

        /// <summary>
        /// Each port unsubscribes OnPortEventReceived and releases its socket; because the fields
        /// are then nulled, OpenConnection must be called again before any Handle method.
        /// </summary>
        public async Task CloseConnection()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.CloseConnection");
            await Task.Run(() =>
            {
                if (_mainPort != null)
                    _mainPort.CloseSocketPort(OnPortEventReceived);

                if (_msgPort != null)
                    _msgPort.CloseSocketPort(OnPortEventReceived);

                if (_receiptPort != null)
                    _receiptPort.CloseSocketPort(OnPortEventReceived);
            });

            _mainPort = null;
            _msgPort = null;
            _receiptPort = null;
        }

        /// <summary>
        /// Clears every completion flag, including ReportRequest; ExceptionInProcess is not touched
        /// here and is reset only in HandleMessageAsync.
        /// </summary>
        private async Task InitResponses()
        {
            await Task.Run(() =>
            {
                ProcessEnded = false;
                ResultReturned = false;
                ReportRequest = false;
                CardInserted = false;
                CardRemoved = false;
                UserInputNeeded = false;
            });
        }

        /// <summary>
        /// Each Start method returns at once when its loop is already running, so calling this on
        /// every request keeps one loop per port.
        /// </summary>
        private async Task StartListeners()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.StartListeners");
            await Task.Run(() =>
            {
                _mainPort.StartBulkListeningOnPort();
                _receiptPort.StartBulkListeningOnPort();
                _msgPort.StartByteListeningOnPort("99=0");
            });
        }

        /// <summary>
        /// Passing in an existing TransactionResponse lets a follow-up request add to an earlier
        /// result. A stored exception is thrown before anything is returned. When the exchange
        /// ended normally, the method waits two more seconds so receipts from the secondary port
        /// can still be registered; after a timeout it returns at once.
        /// </summary>
        public async Task<TransactionResponse> HandleMessageAsync(string message, TransactionResponse transactionResponse = null, bool sendOnMessagePort = false)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.HandleMessageAsync");

            ExceptionInProcess = null;
            ResponseConstructor = new WorldpayResponse.ResponseConstructor(_pluginLogger);
            ResponseConstructor.TransactionResponse = transactionResponse ?? new TransactionResponse();
            await InitResponses();
            await StartListeners();
            await SendRequestAndWaitForResult(message, sendOnMessagePort);

            if (ExceptionInProcess != null)
            {
                throw ExceptionInProcess;
            }

            if (ProcessEnded)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Process has ended, wait for receipts for 2 sec");
                await Task.Delay(2000);
            }

            return ResponseConstructor.TransactionResponse;
        }

        /// <summary>
        /// Sends the messages in order and waits for each before sending the next; only
        /// ProcessEnded is cleared between them, so the card flags and ResultReturned carry over.
        /// An empty list sends nothing, and ExceptionInProcess is neither reset nor thrown here.
        /// </summary>
        public async Task<TransactionResponse> HandleLastTransactionAsync(List<string> messageList)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.HandleLastTransactionAsync");

            ResponseConstructor = new WorldpayResponse.ResponseConstructor(_pluginLogger);
            await InitResponses();
            await StartListeners();
            foreach (var message in messageList)
            {
                ProcessEnded = false;
                await SendRequestAndWaitForResult(message, false);
            }

            return ResponseConstructor.TransactionResponse;
        }

        /// <summary>
        /// ReportRequest is set after InitResponses has cleared it, so any main-port message ends
        /// the wait, and the result is read from ReportResponse instead.
        /// </summary>
        public async Task<ReportResponse> HandleReportMessageAsync(string message)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.HandleReportMessageAsync");

            ResponseConstructor = new WorldpayResponse.ResponseConstructor(_pluginLogger);
            await InitResponses();
            ReportRequest = true;
            await StartListeners();
            await SendRequestAndWaitForResult(message, false);

            return ResponseConstructor.ReportResponse;
        }

        /// <summary>
        /// Waits one second before sending, then polls the flags in a tight loop on a pool thread.
        /// The card-removal wait shares the deadline of the first wait rather than getting its own.
        /// On timeout the method only logs and returns; callers can tell because ProcessEnded is
        /// still false.
        /// </summary>
        private async Task SendRequestAndWaitForResult(string message, bool sendOnMessagePort = false)
        {
            await Task.Delay(1000);

            if (sendOnMessagePort)
            {
                await _msgPort.SendMessageString(message);
            }
            else
            {
                await _mainPort.SendMessageString(message);
            }

            // Holds the deadline: the current time plus TimeoutValue seconds, for example 60
            // seconds after the send.
            var waitTimeStarted = DateTime.Now.AddSeconds(_ss.GetValueInt(SettingType.TimeoutValue));

            await Task.Run(() =>
            {
                while (!ProcessEnded)
                {
                    if (waitTimeStarted < DateTime.Now)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, $"Timeout waiting for response");
                        break;
                    }
                }
                // With a card inserted, a finished result is not enough; the loop keeps waiting
                // for removal and stops early only when a prompt needs user input.
                if (CardInserted)
                {
                    while (!CardRemoved)
                    {
                        if (UserInputNeeded)
                            break;

                        if (waitTimeStarted < DateTime.Now)
                        {
                            _pluginLogger.Log(LoggingLevel.ERROR, $"Timeout waiting for response");
                            return;
                        }
                    }
                }
            });

            _pluginLogger.Log(LoggingLevel.INFO, $"Process ended = {ProcessEnded}");
        }

        /// <summary>
        /// Dispatches first by port number, compared with current settings on every call, and then
        /// by substring. Secondary-port messages return after receipt handling, so the status check
        /// and the closing chain of prompt and card checks apply to main-port and message-port
        /// messages.
        /// </summary>
        private void OnPortEventReceived(int port, string message)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.OnPortEventReceived: Port:" + port);

            if (port.Equals(_ss.GetValueInt(SettingType.MessagePort)))
            {
                ProgressUpdateEvent?.Invoke(message);

                // An invalid-request reply ends the wait and becomes an EFTException that
                // HandleMessageAsync throws.
                if (message.IndexOf("info:InvalidReq") >= 0)
                {
                    ExceptionInProcess = new EFTException(EFTErrorCode.HostConnection, message);
                    ProcessEnded = true;
                }

                if (message.IndexOf("chipCardInserted99") >= 0)
                {
                    CardInserted = true;
                    _pluginLogger.Log(LoggingLevel.INFO, "Card inserted");
                }

                // A removal counts only after an insertion has been seen in the same exchange.
                if (CardInserted && message.IndexOf("info:CardRemoved") >= 0)
                {
                    CardRemoved = true;
                    _pluginLogger.Log(LoggingLevel.INFO, "Card removed");
                }
            }

            if (port.Equals(_ss.GetValueInt(SettingType.SecondaryPort)))
            {
                // A message that names both copies is passed on whole; otherwise the first keyword
                // that matches picks the receipt type, and a message with neither keyword is
                // ignored.
                if (message.Contains("MERCHANT") && message.Contains("CUSTOMER"))
                {
                    ResponseConstructor.RegisterReceipts(message);
                }
                else if (message.IndexOf("MERCHANT") >= 0)
                {
                    ResponseConstructor.RegisterReceipt(ReceiptType.Merchant, message);
                }
                else if (message.IndexOf("CUSTOMER") >= 0)
                {
                    ResponseConstructor.RegisterReceipt(ReceiptType.Customer, message);
                }

                return;
            }

            // Messages logged as pings set the connection state from the "3=" value they carry,
            // with any other value giving Undefined, and end the wait without reaching the
            // main-port handling.
            if (message.IndexOf("2=24\n") >= 0)
            {
                if (message.IndexOf("3=45\n") >= 0)
                {
                    ConnectionStatusChanged?.Invoke(ConnectionStatus.Active);
                }
                else if (message.IndexOf("3=44\n") >= 0)
                {
                    ConnectionStatusChanged?.Invoke(ConnectionStatus.Inactive);
                }
                else
                {
                    ConnectionStatusChanged?.Invoke(ConnectionStatus.Undefined);
                }

                ProcessEnded = true;
                _pluginLogger.Log(LoggingLevel.INFO, $"Ping: Process ended = {ProcessEnded}");
                return;
            }

            if (port.Equals(_ss.GetValueInt(SettingType.MainPort)))
            {
                ResponseConstructor.ProcessResponse(message);

                // For a report, any main-port message completes it; for a transaction, a result
                // counts as returned once either transaction id has been filled in.
                if (ReportRequest)
                    ProcessEnded = true;
                else
                    ResultReturned = !string.IsNullOrEmpty(ResponseConstructor.TransactionResponse.Ids.EFTTransactionId) ||
                                     !string.IsNullOrEmpty(ResponseConstructor.TransactionResponse.Ids.TransactionId);

                // A result with no card inserted ends the wait at once, and one with a card ends
                // it only after removal. Messages containing "2=12" or "2=13" end it whether or
                // not there is a result; because these are substring matches, longer values that
                // start with those digits match too.
                if (ResultReturned && !CardInserted)
                    ProcessEnded = true;
                else if (ResultReturned && CardRemoved)
                    ProcessEnded = true;
                else if (message.IndexOf("2=12") >= 0 || message.IndexOf("2=13") >= 0)
                    ProcessEnded = true;

                _pluginLogger.Log(LoggingLevel.INFO, $"Result returned = {ResultReturned}");
            }

            // The three prompt responses set UserInputNeeded as well as ProcessEnded, which also
            // releases the card-removal wait; "2=402" and "2=403" only end the wait.
            if (message.IndexOf("2=400") >= 0)
            {
                ResponseConstructor.ProcessVoiceAuthenticationResponse(message);
                UserInputNeeded = true;
                ProcessEnded = true;
            }
            else if (message.IndexOf("2=401") >= 0)
            {
                ResponseConstructor.ProcessSignatureVerificationResponse();
                UserInputNeeded = true;
                ProcessEnded = true;
            }
            else if (message.IndexOf("2=405") >= 0)
            {
                ResponseConstructor.ProcessCashbackConfirmationResponse();
                UserInputNeeded = true;
                ProcessEnded = true;
            }
            else if (message.IndexOf("2=402") >= 0)
            {
                ProcessEnded = true;
            }
            else if (message.IndexOf("2=403") >= 0)
            {
                ProcessEnded = true;
            }
            else if (message.IndexOf("info:CardRemoved") >= 0)
            {
                ProcessEnded = ResultReturned;
            }
            else if (message.IndexOf("R_approved99=0") >= 0)
            {
                ProcessEnded = ResultReturned;
            }
        }
    }
}
