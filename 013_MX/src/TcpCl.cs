/*
 * Keeps one TCP connection to the terminal and turns its incoming bytes into whole response
 * messages for a callback. Connect opens the socket and starts a background listener thread. That
 * thread polls the stream, decodes each read as UTF-8, repairs Addendum fields that decode badly,
 * and splits the text on <RESPONSE> tokens before calling OnRecieved. SendRAWData writes straight
 * to the same stream from the caller's thread. Lost connections and errors reach the callback as
 * text starting with ERROR, after which the listener thread ends.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Text;

namespace MX
{
    public class TcpCl
    {
        /// <summary>
        /// Markers that frame each terminal response; the listener uses them to cut the text stream
        /// into messages.
        /// </summary>
        private string beginResponseToken = "<RESPONSE>";
        private string endResponseToken = "</RESPONSE>";

        private TcpClient tcp = null;
        private NetworkStream stream = null;
        private event RecieveHandler OnRecieved = null;

        private Thread listener = null;
        private bool RunThread = false;
        private byte[] data = new byte[2];

        public bool Connected => tcp != null && tcp.Connected;

        public TcpCl(RecieveHandler onRecieved)
        {
            OnRecieved += onRecieved;
        }
        /// <summary>
        /// Runs at finalization. When still connected, it clears RunThread so the listener loop
        /// stops, then closes the stream and the socket.
        /// </summary>
        ~TcpCl()
        { //dispose listener and connection
            if (this.Connected)
            {
                RunThread = false;
                Disconnect();
                Gateway.log("Dispose connection.");
            }

        }

        public bool Connect(string host, int port)
        {
            bool result = false;
            try
            {
                // A new TcpClient is made on every call, so a reconnect replaces the old socket.
                // The listener reads the stream field on each pass, so it picks up the new one.
                tcp = new TcpClient();

                tcp.Connect(host, port);
                stream = tcp.GetStream();
                int l = tcp.ReceiveBufferSize;
                //Read thread
                if (listener == null || !listener.IsAlive)
                {
                    // A listener starts only when none is alive, so reconnecting does not add a
                    // second reader. As a background thread, it does not keep the process alive.
                    listener = new Thread(Listener)
                    {
                        IsBackground = true
                    };
                    RunThread = true;
                    listener.Start();
                }

                result = true;
            }
            catch (Exception e)
            {
                Gateway.log("Terminal connection error: " + host + ":" + port.ToString() + " " + e.ToString());
                Disconnect();
                result = false;
            }
            return result;
        }
        public void Disconnect()
        {
            try
            {
                if (stream != null)
                {
                    stream.Close();
                    Gateway.log("Tcp stream close");
                }
            }
            catch (Exception e)
            {
                Gateway.log("Tcp stream close error: " + e.ToString());
            }
            try
            {
                if (tcp != null && tcp.Connected)
                {
                    if (tcp != null && tcp.Client.Connected) tcp.Client.Disconnect(true);
                    tcp.Close();
                    Gateway.log("Tcp disconnection");
                }
            }
            catch (Exception e)
            {
                Gateway.log("Terminal tcpip DisConnection error: " + e.ToString());
            }
        }
        public void SendRAWData(string req)
        {
            // A null or empty request is sent as a single space, so at least one byte goes out.
            // Nothing is sent when no stream exists, and write errors are swallowed.
            if (req == null || req == "") req = " ";
            if (stream != null)
            {
                try
                {
                    Byte[] sendBytes = Encoding.UTF8.GetBytes(req);
                    stream.Write(sendBytes, 0, sendBytes.Length);
                }
                catch
                {
                }
            }
        }
        private void Listener()
        {
            // Text held back between passes: the start of a response whose end has not arrived
            // yet.
            string unFinishRes = string.Empty;
            Byte[] bytes = new Byte[10240];
            // One decoder across reads keeps a character that a read splits whole.
            Decoder utf8Decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(bytes.Length)];
            StringBuilder sbRead = new StringBuilder();
            int memoryAppend = 0;

            while (RunThread)
            {
                try
                {

                    // A pass runs when the socket polls readable, which also happens once the peer
                    // has closed. It also runs when held-back text is waiting to be examined
                    // again.
                    if ((stream != null) && stream.CanRead && ((stream.Socket.Poll(0, SelectMode.SelectRead)) || unFinishRes.Length > 0))
                    {
                        sbRead.Append(unFinishRes);
                        int i = 0;
                        bool failConnection = false;
                        try
                        {
                            if (stream.Socket.Poll(0, SelectMode.SelectRead))
                            {
                                do
                                {
                                    i = stream.Read(bytes, 0, bytes.Length);
                                    // A read of 0 bytes means the peer closed the connection.
                                    if (i == 0) failConnection = true;

                                    // The same bytes are also decoded with the system default
                                    // encoding. This copy is kept only as a source for repairing
                                    // Addendum fields.
                                    var stringEncoding = Encoding.Default.GetString(bytes, 0, i);
                                    var stringUtf8 = new string(chars, 0, utf8Decoder.GetChars(bytes, 0, i, chars, 0));
                                    // When UTF-8 decoding produced a replacement character, the
                                    // whole chunk becomes the result of ChangeWrongNotes, because
                                    // replacing a string with itself yields the replacement.
                                    if (stringUtf8.Contains("�"))
                                    {
                                        stringUtf8 = stringUtf8.Replace(stringUtf8, ChangeWrongNotes(stringUtf8, stringEncoding));
                                    }

                                    sbRead.AppendFormat("{0}", stringUtf8);

                                } while ((stream.DataAvailable));
                            }
                        }
                        catch
                        {
                            failConnection = true;
                        }

                        // An empty read, or a closed or failing socket, disconnects, reports to
                        // the callback and ends the thread.
                        if ((sbRead.Length == 0) || failConnection)
                        {
                            Disconnect();
                            OnRecieved("ERROR: Disconnected by Host.");
                            return;
                        }
                        string res = sbRead.ToString();
                        sbRead.Clear();
                        if (res == "ERROR!")
                        {
                            OnRecieved("ERROR: Incomming message failed!./n");
                            return;
                        }
                        // The search starts past the first token's length, so it finds a second
                        // <RESPONSE> in the text. For "<RESPONSE>a</RESPONSE><RESPONSE>b" it finds
                        // index 22, so the first 22 characters are delivered and "<RESPONSE>b" is
                        // held for the next pass.
                        int beginResponseTokenIdx = res.IndexOf(beginResponseToken, Math.Min(beginResponseToken.Length, res.Length));
                        if (beginResponseTokenIdx > 0)
                        {
                            //missing response end in sbRead
                            unFinishRes = res.Substring(beginResponseTokenIdx);
                            res = res.Substring(0, beginResponseTokenIdx);
                        }
                        else
                        {
                            // With no second start token, text that contains an end token is
                            // delivered whole. Text without one is held back entirely until more
                            // arrives.
                            if (res.Contains(endResponseToken)) unFinishRes = string.Empty;
                            else
                            {
                                unFinishRes = res;
                                res = string.Empty;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(res))
                        {
                            OnRecieved(res);
                        }
                    }
                    Thread.Sleep(10);
                }
                catch (Exception e)
                {
                    Disconnect();
                    OnRecieved("ERROR: Listener not ready :" + e.ToString());
                    return;
                }
            }
        }

        /// <summary>
        /// Repairs the Addendum1Settle to Addendum4Settle elements of the UTF-8 text. When an
        /// element's UTF-8 span holds a replacement character, that span is replaced by the one
        /// from the default-encoding text, using positions found in newRes. Each span length adds
        /// 18, the length of a closing tag such as &lt;/Addendum2Settle&gt;, so the closing tag is
        /// included.
        /// </summary>
        private string ChangeWrongNotes(string res, string newRes)
        {
            string listenerRes = res;

            // Each block runs only when both tags of its element appear in the UTF-8 text; the
            // four blocks differ only in the element number.
            if (listenerRes.Contains("<Addendum2Settle>") && listenerRes.Contains("</Addendum2Settle>"))
            {
                int _stIndex = newRes.IndexOf("<Addendum2Settle>");
                int _endIndex = newRes.IndexOf("</Addendum2Settle>");

                string _newResValue = newRes.Substring(_stIndex, _endIndex - _stIndex + 18);
                string _resValue = listenerRes.Substring(_stIndex, _endIndex - _stIndex + 18);
                if ((_newResValue != null) || (_newResValue != string.Empty))
                {
                    if (_resValue.Contains("�"))
                        listenerRes = listenerRes.Replace(_resValue, _newResValue);
                }
            }
            if (listenerRes.Contains("<Addendum3Settle>") && listenerRes.Contains("</Addendum3Settle>"))
            {
                int _stIndex = newRes.IndexOf("<Addendum3Settle>");
                int _endIndex = newRes.IndexOf("</Addendum3Settle>");

                string _newResValue = newRes.Substring(_stIndex, _endIndex - _stIndex + 18);
                string _resValue = listenerRes.Substring(_stIndex, _endIndex - _stIndex + 18);
                if ((_newResValue != null) || (_newResValue != string.Empty))
                {
                    if (_resValue.Contains("�"))
                        listenerRes = listenerRes.Replace(_resValue, _newResValue);
                }
            }
            if (listenerRes.Contains("<Addendum1Settle>") && listenerRes.Contains("</Addendum1Settle>"))
            {
                int _stIndex = newRes.IndexOf("<Addendum1Settle>");
                int _endIndex = newRes.IndexOf("</Addendum1Settle>");

                string _newResValue = newRes.Substring(_stIndex, _endIndex - _stIndex + 18);
                string _resValue = listenerRes.Substring(_stIndex, _endIndex - _stIndex + 18);
                if ((_newResValue != null) || (_newResValue != string.Empty))
                {
                    if (_resValue.Contains("�"))
                        listenerRes = listenerRes.Replace(_resValue, _newResValue);
                }
            }
            if (listenerRes.Contains("<Addendum4Settle>") && listenerRes.Contains("</Addendum4Settle>"))
            {
                int _stIndex = newRes.IndexOf("<Addendum4Settle>");
                int _endIndex = newRes.IndexOf("</Addendum4Settle>");

                string _newResValue = newRes.Substring(_stIndex, _endIndex - _stIndex + 18);
                string _resValue = listenerRes.Substring(_stIndex, _endIndex - _stIndex + 18);
                if ((_newResValue != null) || (_newResValue != string.Empty))
                {
                    if (_resValue.Contains("�"))
                        listenerRes = listenerRes.Replace(_resValue, _newResValue);
                }
            }

            return listenerRes;
        }
    }
}
