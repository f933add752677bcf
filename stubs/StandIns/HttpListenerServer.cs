// The plain-HTTP loop that the stand-ins reached over HTTP share: listens on 127.0.0.1:port and hands each
// request to the stand-in on a worker thread, until the run is cancelled.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public static class HttpListenerServer
    {
        public static async Task RunAsync(int port, Action<HttpListenerContext> serve, CancellationToken cancellationToken)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            using var registration = cancellationToken.Register(() => listener.Close());
            while (!cancellationToken.IsCancellationRequested)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => serve(context));
            }
        }
    }
}
