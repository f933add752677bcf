using System.Net;
using System.Net.Sockets;

namespace MelveDex.Tests
{
    /// <summary>Free loopback ports for the stand-ins the tests start.</summary>
    internal static class StandInPorts
    {
        private static readonly System.Collections.Generic.HashSet<int> Given = new System.Collections.Generic.HashSet<int>();

        /// <summary>A free port not handed out before in this run, so stand-ins started side by side never share one.</summary>
        public static int Free()
        {
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                lock (Given)
                {
                    if (Given.Add(port) && !Given.Contains(port + 1000))
                        return port;
                }
            }
        }

        /// <summary>A free port whose port + offset is free too.</summary>
        public static int FreePair(int offset)
        {
            while (true)
            {
                var port = Free();
                if (port + offset > 65535) continue;
                try
                {
                    var second = new TcpListener(IPAddress.Loopback, port + offset);
                    second.Start();
                    second.Stop();
                    lock (Given)
                    {
                        if (!Given.Add(port + offset)) continue;
                    }
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }
    }
}
