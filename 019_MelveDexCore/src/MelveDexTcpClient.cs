/*
 * Wraps one TcpClient for text and byte exchanges with a remote device, logging each step and
 * turning socket failures into EAException codes. Connect must run before any send or receive.
 * Close disposes the client and nulls it, after which Connect builds a new one. Sends write
 * through the client's NetworkStream on a thread-pool task. Receives read that stream byte by byte
 * until an end marker or, with no marker, until no more data is buffered. lastMessage and
 * lastResponse are shared across calls only to skip logging repeated text, and the SendAndReceive
 * overloads chain one send and one receive.
 */
namespace MelveDex.Core
{
    using Domain;
    using Domain.ExternalAccessoryManagement;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    public class MelveDexTcpClient
    {
        /// <summary>
        /// Close sets this to null, so members that check for null treat the client as closed until
        /// Connect creates a new one.
        /// </summary>
        private TcpClient tcpClient;
        private readonly Logger logger;
        private string name;

        /// <summary>
        /// Reads back in brackets, so log lines look like "TcpClient[5000] ..."; a null name reads
        /// back as "[]".
        /// </summary>
        public string Name
        {
            get
            {
                return "[" + name + "]";
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Serves both as the per-read socket timeout and as the bound of the receive loop; values
        /// of 0 or less leave the stream's read timeout unchanged.
        /// </summary>
        public int TimeoutInSeconds { get; }

        /// <summary>
        /// The TcpClient is created unconnected; Connect must be called before sending or
        /// receiving.
        /// </summary>
        public MelveDexTcpClient(int timeoutInSeconds, Logger logger, string name = "")
        {
            this.logger = logger;
            this.tcpClient = new TcpClient();
            this.TimeoutInSeconds = timeoutInSeconds;
            this.Name = name;
        }

        /// <summary>
        /// With these overloads a call such as new MelveDexTcpClient(logger) matches both the
        /// one-argument and the optional-name constructor.
        /// </summary>
        public MelveDexTcpClient(Logger logger) : this(30, logger, string.Empty) { }
        public MelveDexTcpClient(Logger logger, string name = "") : this(30, logger, name) { }
        public MelveDexTcpClient(int timeoutInSeconds, Logger logger) : this(timeoutInSeconds, logger, string.Empty) { }

        // define last messages
        private string lastMessage = string.Empty;
        /// <summary>
        /// lastMessage and lastResponse hold the previous send and receive text, compared only so
        /// the same text is not logged twice in a row.
        /// </summary>
        private string lastResponse = string.Empty;

        public bool Connected
        {
            get
            {
                // After Close the field is null, so this reports false instead of throwing.
                if (this.tcpClient == null)
                {
                    return false;
                }

                return tcpClient.Connected;
            }
        }

        public async Task Connect(string ip, int port)
        {
            try
            {
                if (this.tcpClient == null)
                {
                    this.tcpClient = new TcpClient();
                }

                // A client with no name is named after its port on first connect, e.g. port 5000
                // gives Name "[5000]"; an explicit name is kept.
                if (string.IsNullOrEmpty(this.name))
                {
                    this.Name = port.ToString();
                }

                await this.tcpClient.ConnectAsync(ip, port);
            }
            catch (System.Exception exception)
            {
                logger.Log(LoggingLevel.ERROR, "TcpClient" + Name + " unable to connect to client: ip " + ip + " Port: " + port + "\nError message: " + exception.Message);
                // A connect failure of any type is rethrown as FailedToConnect, with the original
                // exception kept as the inner exception.
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "TcpClient" + Name + " could not establish connection", exception);
            }

            // Reached only when ConnectAsync completed without throwing.
            logger.Log(LoggingLevel.INFO, "TcpClient" + Name + " successfully connected to client: ip " + ip + " Port: " + port);
        }

        public async Task Close()
        {
            if (this.tcpClient == null)
            {
                return;
            }

            try
            {
                await Task.Run(() =>
                {
                    // The stream is closed only while connected, since GetStream throws on an
                    // unconnected client.
                    if (this.tcpClient.Connected)
                    {
                        this.tcpClient.GetStream().Close();
                        logger.Log(LoggingLevel.INFO, "TcpClient" + Name + " successfully closed stream");
                    }

                    this.tcpClient.Close();
                    logger.Log(LoggingLevel.INFO, "TcpClient" + Name + " successfully closed client");
                });
            }
            catch (System.Exception exception)
            {
                logger.Log(LoggingLevel.ERROR, "TcpClient" + Name + " unable to close TcpClient:" + Name + "\nError message: " + exception.Message);
                throw new EAException(EAException.EAErrorCode.Unknown, "TcpClient" + Name + " could not close connection.", exception);
            }
            finally
            {
                // Runs on success and failure alike, so the client is disposed and nulled either
                // way, and a later Connect builds a fresh TcpClient.
                if (this.tcpClient != null)
                {
                    this.tcpClient.Dispose();
                    this.tcpClient = null;
                    logger.Log(LoggingLevel.INFO, "TcpClient" + Name + " dispose TcpClient:" + Name + " to free up all resources");
                }
            }
        }

        public async Task Send(string message, bool withNewLine = true)
        {
            await Task.Run(() =>
            {
                if (this.tcpClient.Connected)
                {
                    // A new writer is built for each call over the shared NetworkStream; it is
                    // flushed but not disposed, because disposing a StreamWriter closes the stream
                    // beneath it. Its default encoding is UTF-8.
                    StreamWriter sw = new StreamWriter(this.tcpClient.GetStream());

                    // Repeats of the previous message are not logged, except ones containing ACK
                    // or NAK, so every acknowledgment still shows in the log.
                    if (!message.Equals(lastMessage) ||
                         message.Contains(ControlCharacter.ACK.ToString()) ||
                         message.Contains(ControlCharacter.NAK.ToString()))
                    {
                        logger.Log(LoggingLevel.DEBUG, "TcpClient" + Name + " sending : " + message);
                    }

                    if (withNewLine)
                    {
                        // WriteLine appends the writer's NewLine, which defaults to
                        // Environment.NewLine.
                        sw.WriteLine(message);
                    }
                    else
                    {
                        sw.Write(message);
                    }

                    // Without Flush the text could stay in the writer's buffer and never reach the
                    // socket.
                    sw.Flush();
                    this.lastMessage = message;
                }
                else
                {
                    // Thrown inside the task, so it reaches the caller when the returned Task is
                    // awaited.
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "TcpClient" + Name + " unable to connect to Network service");
                }
            });
        }

        /// <summary>
        /// Returns the raw bytes of one response. With a marker, reading stops once the text read
        /// so far ends with it, e.g. marker "\r\n" on "OK\r\n" returns 4 bytes, marker included.
        /// With a null or empty marker it stops as soon as DataAvailable is false, returning
        /// whatever had arrived by then.
        /// </summary>
        public async Task<byte[]> ReceiveBytes(string endOfMessage)
        {
            if (this.tcpClient != null && this.tcpClient.Connected)
            {
                return await Task.Run<byte[]>(() =>
                {
                    // The reader only supplies BaseStream; its own buffered decoding is never
                    // used, so it holds back no bytes between calls.
                    StreamReader respStreamReader = new StreamReader(this.tcpClient.GetStream());
                    Stopwatch awaitResponse = new Stopwatch();
                    string responseData = "";
                    bool endOfMessageSpecified = !string.IsNullOrEmpty(endOfMessage);
                    bool hasMoreData = true;
                    System.Collections.Generic.List<byte> lByte = new System.Collections.Generic.List<byte>();

                    if (this.TimeoutInSeconds > 0)
                    {
                        // E.g. 30 seconds gives 30000 ms; a ReadByte that waits longer throws
                        // IOException, which is caught below and reported as CommunicationFailure.
                        respStreamReader.BaseStream.ReadTimeout = (this.TimeoutInSeconds * 1000);
                    }

                    awaitResponse.Start();
                    while (awaitResponse.ElapsedMilliseconds <= (this.TimeoutInSeconds * 1000))
                    {
                        while (hasMoreData)
                        {
                            try
                            {
                                // Raw bytes from the socket: a reader would decode them as text and block in Peek.
                                int read = respStreamReader.BaseStream.ReadByte();
                                // -1 means the remote side has closed the connection, so no
                                // further byte can come.
                                if (read == -1)
                                {
                                    logger.Log(LoggingLevel.ERROR, "TcpClient" + Name + " connection closed by the remote side");
                                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                                }

                                lByte.Add((byte)read);
                                // Each byte becomes the char with the same code, one char per
                                // byte, so the marker check compares bytes rather than decoded
                                // characters.
                                responseData += ((char)read).ToString();
                                // With a marker "\x03", reading stops right after the first
                                // "\x03": compared ordinally, a control character is not ignored.
                                hasMoreData = endOfMessageSpecified ? !responseData.EndsWith(endOfMessage, System.StringComparison.Ordinal) : ((NetworkStream)respStreamReader.BaseStream).DataAvailable;
                            }
                            catch (IOException exception)
                            {
                                logger.Log(LoggingLevel.ERROR, "TcpClient" + Name + " Exception: " + exception);
                                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                            }
                        }

                        if (responseData.Length > 0)
                        {
                            // Null bytes become spaces only in the logged text; the returned array
                            // still holds them.
                            responseData = responseData.Replace("\0", " ");
                            if (!responseData.Equals(lastResponse) && !responseData.Equals("\r\n"))
                            {
                                logger.Log(LoggingLevel.DEBUG, "TcpClient" + Name + " receiving: " + responseData);
                            }

                            // A bare "\r\n" is neither logged nor remembered, so the next response
                            // is still compared with the last real one.
                            if (!responseData.Equals("\r\n"))
                            {
                                lastResponse = responseData;
                            }

                            return lByte.ToArray();
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }

                    awaitResponse.Stop();
                    awaitResponse = null;
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "TcpClient" + Name + ": No response from socket");
                });
            }
            else
            {
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "TcpClient" + Name + " unable to connect to Network service");
            }
        }

        /// <summary>
        /// Uses the same read loop as ReceiveBytes but returns text with null characters removed,
        /// e.g. "OK\0\0" returns "OK"; a marker stays at the end of the result.
        /// </summary>
        public async Task<string> Receive(string endOfMessage)
        {
            if (this.tcpClient != null && this.tcpClient.Connected)
            {
                return await Task.Run<string>(() =>
                {
                    StreamReader respStreamReader = new StreamReader(this.tcpClient.GetStream());
                    Stopwatch awaitResponse = new Stopwatch();
                    string responseData = "";
                    bool endOfMessageSpecified = !string.IsNullOrEmpty(endOfMessage);
                    bool hasMoreData = true;

                    if (this.TimeoutInSeconds > 0)
                    {
                        respStreamReader.BaseStream.ReadTimeout = (this.TimeoutInSeconds * 1000);
                    }

                    awaitResponse.Start();
                    while (awaitResponse.ElapsedMilliseconds <= (this.TimeoutInSeconds * 1000))
                    {
                        while (hasMoreData)
                        {
                            try
                            {
                                // Raw bytes from the socket: a reader's Peek blocks until more data arrives.
                                int read = respStreamReader.BaseStream.ReadByte();
                                if (read == -1)
                                {
                                    logger.Log(LoggingLevel.ERROR, "TcpClient" + Name + " connection closed by the remote side");
                                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                                }

                                responseData += ((char)read).ToString();
                                hasMoreData = endOfMessageSpecified ? !responseData.EndsWith(endOfMessage, System.StringComparison.Ordinal) : ((NetworkStream)respStreamReader.BaseStream).DataAvailable;
                            }
                            catch (IOException exception)
                            {
                                logger.Log(LoggingLevel.ERROR, "TcpClient" + Name + " Exception: " + exception);
                                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                            }
                        }

                        if (responseData.Length > 0)
                        {
                            responseData = responseData.Replace("\0", string.Empty);
                            if (!responseData.Equals(lastResponse) && !responseData.Equals("\r\n"))
                            {
                                logger.Log(LoggingLevel.DEBUG, "TcpClient" + Name + " receiving: " + responseData);
                                // Unlike ReceiveBytes, lastResponse changes here only when the
                                // response was logged.
                                lastResponse = responseData;
                            }

                            return responseData;
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }

                    awaitResponse.Stop();
                    awaitResponse = null;
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "TcpClient" + Name + ": No response from socket");
                });
            }
            else
            {
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "TcpClient" + Name + " unable to connect to Network service");
            }
        }

        /// <summary>
        /// With no marker, the read ends once the socket has no more buffered data.
        /// </summary>
        public async Task<string> Receive()
        {
            return await Receive(string.Empty);
        }

        /// <summary>
        /// Sends with a trailing newline, then reads without a marker.
        /// </summary>
        public async Task<string> SendAndReceive(string request)
        {
            await Send(request);
            return await Receive();
        }

        public async Task<string> SendAndReceive(string request, string endOfResponse)
        {
            await Send(request);
            return await Receive(endOfResponse);
        }

        /// <summary>
        /// Hands out the live NetworkStream, so bytes read through it are no longer there for
        /// Receive. TcpClient.GetStream throws if the client is not connected.
        /// </summary>
        public NetworkStream GetStream()
        {
            return this.tcpClient.GetStream();
        }

        /// <summary>
        /// Writes the bytes as they are, with no newline; no flush is needed because NetworkStream
        /// has no write buffer.
        /// </summary>
        public async Task Send(byte[] message)
        {
            await Task.Run(() =>
            {
                if (this.tcpClient.Connected)
                {
                    NetworkStream stream = this.tcpClient.GetStream();

                    if (!message.Equals(lastMessage) ||
                         message.Contains((byte)ControlCharacter.ACK) ||
                         message.Contains((byte)ControlCharacter.NAK))
                    {
                        // Logged as ASCII with nulls dropped, so bytes above 127 appear as '?'.
                        logger.Log(LoggingLevel.DEBUG, "TcpClient" + Name + " sending : " + Encoding.ASCII.GetString(message).Replace("\0",""));
                    }

                    stream.Write(message, 0, message.Length);
                }
                else
                {
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "TcpClient" + Name + " unable to connect to Network service");
                }
            });
        }

        public async Task<string> SendAndReceive(byte[] request)
        {
            await Send(request);
            return await Receive();
        }

        public async Task<string> SendAndReceive(byte[] request, string endOfResponse)
        {
            await Send(request);
            return await Receive(endOfResponse);
        }
    }
}
