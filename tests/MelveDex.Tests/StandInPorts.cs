using System.Net;
using System.Net.Sockets;

namespace MelveDex.Tests
{
    /// <summary>Free loopback ports for the stand-ins the tests start.</summary>
    internal static class StandInPorts
    {
        public static int Free()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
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
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }
    }
}
