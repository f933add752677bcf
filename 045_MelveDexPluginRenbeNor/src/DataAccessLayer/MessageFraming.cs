// The framing of both channels to the terminal (the missing Dal and listener held it): each XML
// message is sent as a 4-byte big-endian length and the UTF-8 text, as IFSF over TCP does.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MelveDex.Plugin.RenbeNor.DataAccessLayer
{
    internal static class MessageFraming
    {
        internal static async Task WriteAsync(Stream stream, string xml, CancellationToken cancellationToken = default)
        {
            var body = Encoding.UTF8.GetBytes(xml);
            var frame = new byte[4 + body.Length];
            frame[0] = (byte)(body.Length >> 24);
            frame[1] = (byte)(body.Length >> 16);
            frame[2] = (byte)(body.Length >> 8);
            frame[3] = (byte)body.Length;
            Array.Copy(body, 0, frame, 4, body.Length);
            await stream.WriteAsync(frame, 0, frame.Length, cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }

        /// <summary>Reads one message; null when the other side closed the connection.</summary>
        internal static async Task<string> ReadAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            var header = await ReadExactlyAsync(stream, 4, cancellationToken);
            if (header == null)
                return null;
            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            if (length < 0 || length > 1024 * 1024)
                throw new InvalidDataException($"Invalid message length {length}");
            var body = await ReadExactlyAsync(stream, length, cancellationToken);
            if (body == null)
                return null;
            return Encoding.UTF8.GetString(body);
        }

        private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count, CancellationToken cancellationToken)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = await stream.ReadAsync(buffer, read, count - read, cancellationToken);
                if (n == 0)
                    return null;
                read += n;
            }
            return buffer;
        }
    }
}
