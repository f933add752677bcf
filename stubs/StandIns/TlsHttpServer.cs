// A small HTTP/1.1 server over TLS on 127.0.0.1 for the stand-ins of terminals that are reached by HTTPS
// (the WebLink terminals of parts 014 and 015). It makes a self-signed certificate for 127.0.0.1 at start
// (the plugins accept any certificate), reads one request per connection and closes after the answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>
    /// Serves HTTP over TLS on the loopback address. RunAsync makes one self-signed certificate,
    /// accepts connections until cancelled and starts ServeAsync for each without awaiting it.
    /// ServeAsync completes the handshake and reads one request into HttpRequestData, whose query
    /// and header keys ignore case. It passes the request to the handler and writes one response
    /// with Connection: close. A handler exception becomes a 500 carrying its message, and any
    /// other failure drops the connection.
    /// </summary>
    public sealed class HttpRequestData
    {
        public string Method, Path, Body;
        public Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public static class TlsHttpServer
    {
        private static readonly Lazy<X509Certificate2> Certificate = new Lazy<X509Certificate2>(MakeCertificate);

        private static X509Certificate2 MakeCertificate()
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            san.AddDnsName("localhost");
            request.CertificateExtensions.Add(san.Build());
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        }

        public static async Task RunAsync(int port, Func<HttpRequestData, (int status, string body)> handle, CancellationToken cancellationToken)
        {
            var certificate = Certificate.Value;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using var stop = cancellationToken.Register(() => listener.Stop());
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var client = await listener.AcceptTcpClientAsync(cancellationToken);
                    _ = ServeAsync(client, certificate, handle);
                }
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested) { }
        }

        private static async Task ServeAsync(TcpClient client, X509Certificate2 certificate, Func<HttpRequestData, (int status, string body)> handle)
        {
            using (client)
            {
                try
                {
                    using var ssl = new SslStream(client.GetStream(), false);
                    await ssl.AuthenticateAsServerAsync(certificate, false, SslProtocols.Tls12 | SslProtocols.Tls13, false);
                    var request = await ReadRequestAsync(ssl);
                    if (request == null) return;
                    (int status, string body) answer;
                    try { answer = handle(request); }
                    catch (Exception e) { answer = (500, "{\"errorText\":\"" + e.Message.Replace("\"", "'") + "\"}"); }
                    var bytes = Encoding.UTF8.GetBytes(answer.body ?? "");
                    var head = $"HTTP/1.1 {answer.status} {Reason(answer.status)}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n";
                    await ssl.WriteAsync(Encoding.ASCII.GetBytes(head));
                    await ssl.WriteAsync(bytes);
                    await ssl.FlushAsync();
                }
                catch (Exception) { }
            }
        }

        private static string Reason(int status) => status switch
        {
            200 => "OK", 201 => "Created", 202 => "Accepted", 206 => "Partial Content", 400 => "Bad Request",
            402 => "Payment Required", 403 => "Forbidden", 404 => "Not Found", 408 => "Request Timeout", _ => "Status"
        };

        private static async Task<HttpRequestData> ReadRequestAsync(Stream stream)
        {
            var head = new MemoryStream();
            var one = new byte[1];
            while (true)
            {
                if (await stream.ReadAsync(one) == 0) return null;
                head.WriteByte(one[0]);
                var n = head.Length;
                if (n >= 4)
                {
                    var b = head.GetBuffer();
                    if (b[n - 4] == '\r' && b[n - 3] == '\n' && b[n - 2] == '\r' && b[n - 1] == '\n') break;
                }
            }
            var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
            var first = lines[0].Split(' ');
            var request = new HttpRequestData { Method = first[0] };
            var target = Uri.UnescapeDataString(first[1]);
            var q = target.IndexOf('?');
            request.Path = q < 0 ? target : target.Substring(0, q);
            if (q >= 0)
                foreach (var pair in target.Substring(q + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var eq = pair.IndexOf('=');
                    request.Query[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? "" : pair.Substring(eq + 1);
                }
            foreach (var line in lines[1..])
            {
                var colon = line.IndexOf(':');
                if (colon > 0) request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if (request.Headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            // Only Content-Length sizes the body. A chunked request body, which HTTP/1.1 servers
            // are required to accept, is read here as empty.
            var length = request.Headers.TryGetValue("Content-Length", out var cl) ? int.Parse(cl) : 0;
            var body = new byte[length];
            var read = 0;
            while (read < length)
            {
                var got = await stream.ReadAsync(body.AsMemory(read, length - read));
                if (got == 0) break;
                read += got;
            }
            request.Body = Encoding.UTF8.GetString(body, 0, read);
            return request;
        }
    }
}
