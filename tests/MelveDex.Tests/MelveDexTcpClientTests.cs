/*
 * Checks that MelveDexTcpClient splits one TCP packet holding two ETX-ended frames into two reads.
 * The first receive returns only the first frame, and the next returns the rest, using both the
 * string and the byte API.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MelveDex.Core;
using Xunit;

namespace MelveDex.Tests
{
    public class MelveDexTcpClientTests
    {
        [Fact]
        public async Task TwoEtxFramedRepliesInOnePacketAreReceivedWholeAndInTurn()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var client = new MelveDexTcpClient(3, new Logger(), "test");
                // The accept is started before Connect, and it is awaited afterwards to get the
                // server side of the connection.
                var accept = listener.AcceptTcpClientAsync();
                await client.Connect("127.0.0.1", port);
                using var terminal = await accept;
                var etx = ControlCharacter.ETX.ToString();
                // Both frames go out in a single write, so the client has to keep the second frame
                // buffered after returning the first.
                var packet = Encoding.ASCII.GetBytes("\u0002first" + etx + "\u0002second" + etx);
                terminal.GetStream().Write(packet, 0, packet.Length);
                Assert.Equal("\u0002first" + etx, await client.Receive(etx));
                Assert.Equal("\u0002second" + etx, await client.Receive(etx));
                terminal.GetStream().Write(packet, 0, packet.Length);
                Assert.Equal(Encoding.ASCII.GetBytes("\u0002first" + etx), await client.ReceiveBytes(etx));
                Assert.Equal(Encoding.ASCII.GetBytes("\u0002second" + etx), await client.ReceiveBytes(etx));
                await client.Close();
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
