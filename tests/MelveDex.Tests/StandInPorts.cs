using System.Net;
using System.Net.Sockets;

namespace MelveDex.Tests
{
    /// <summary>Free loopback ports for the stand-ins the tests start.</summary>
    internal static class StandInPorts
    {
        private static readonly System.Collections.Generic.HashSet<int> Given = new System.Collections.Generic.HashSet<int>();

        private static readonly System.Random Pick = new System.Random();

        /// <summary>A free port not handed out before in this run, so stand-ins started side by side never share one;
        /// taken below the ephemeral range, where a client's outgoing connection could take it before the stand-in binds it.</summary>
        public static int Free()
        {
            while (true)
            {
                int port;
                lock (Given) port = Pick.Next(20000, 31000);
                try
                {
                    var listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    listener.Stop();
                }
                catch (SocketException)
                {
                    continue;
                }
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
