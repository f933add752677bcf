namespace MelveDex.Core
{
    using System.IO;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// The reader MelveDexTcpClient reads replies with. On a socket, Peek() answers -1 when no more
    /// data has arrived instead of waiting for it, so a read "until nothing more is buffered" ends
    /// (on .NET Core a StreamReader's Peek waits on the socket). Read() still waits for the next
    /// character, and both decode UTF-8 as a StreamReader does.
    /// </summary>
    internal sealed class SocketStreamReader : StreamReader
    {
        private readonly Decoder decoder = new UTF8Encoding(false).GetDecoder();
        private readonly byte[] oneByte = new byte[1];
        private readonly char[] chars = new char[2];
        private int count;
        private int position;

        public SocketStreamReader(Stream stream) : base(stream)
        {
        }

        public override int Read()
        {
            return Fill(true) ? chars[position++] : -1;
        }

        public override int Peek()
        {
            return Fill(false) ? chars[position] : -1;
        }

        private bool Fill(bool wait)
        {
            while (position >= count)
            {
                if (!wait && BaseStream is NetworkStream networkStream && !networkStream.DataAvailable)
                {
                    return false;
                }
                if (BaseStream.Read(oneByte, 0, 1) == 0)
                {
                    return false;
                }
                count = decoder.GetChars(oneByte, 0, 1, chars, 0);
                position = 0;
            }
            return true;
        }
    }
}
