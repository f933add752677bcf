/*
 * Tests the Tellador plugin over a serial link made by socat. TelladorTerminal starts a
 * TelladorStandIn on a free loopback port and has socat link a pty path to it. xUnit shares one
 * TelladorTerminal across all TelladorTests through IClassFixture and disposes it after the last
 * test. StartAsync writes the plugin's settings through one EAManagement and then creates a second
 * one with the same id, so the plugin starts with those values. Two tests build their own terminal
 * end so they can watch the serial traffic or split a reply in two, and the socat program must be
 * on the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using GarvoTo.Utilities;
using MelveDex.Plugin.Tellador;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The terminal end of the Tellador link: the stand-in on a loopback port, joined to a virtual serial
    /// port by socat, as the plugin's serial-port setting names it.
    /// </summary>
    public sealed class TelladorTerminal : IDisposable
    {
        /// <summary>
        /// Cancelled in Dispose, which ends the TelladorStandIn loop started in the constructor.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly Process socat;
        public string Tty { get; }

        public TelladorTerminal()
        {
            var port = StandInPorts.Free();
            // The task is discarded and never awaited, so the terminal runs in the background
            // until the token is cancelled.
            _ = new TelladorStandIn().RunAsync(port, cts.Token);
            // A unique name under the test settings folder, so parallel fixtures never link to the
            // same path.
            Tty = Path.Combine(TestSettingsFolder.Path, "tellador-" + Guid.NewGuid().ToString("N") + ".tty");
            // A short pause so the listener is likely up when socat connects to it on start.
            Thread.Sleep(100);
            // socat creates a pty and links it at Tty. "raw" and "echo=0" pass bytes unchanged and
            // send nothing back to the plugin that it did not get from the terminal.
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,link={Tty},raw,echo=0 tcp:127.0.0.1:{port}") { UseShellExecute = false });
            // Waits up to 50 × 50 ms (2.5 s) for the link to appear. If it never does, the
            // constructor does not fail; the first test that opens it does.
            for (var i = 0; i < 50 && !File.Exists(Tty); i++) Thread.Sleep(50);
        }

        public void Dispose()
        {
            // Kill can throw if socat has already exited. The exception is swallowed so that
            // cancelling the terminal below still happens.
            try { socat.Kill(); } catch (Exception) { }
            cts.Cancel();
        }
    }

    /// <summary>
    /// The Tellador plugin the way the service drives it: EAManagement as the factory makes it, its
    /// serial-port and timeout settings through its own settings service (read when the plugin starts,
    /// so the plugin is made again after they change), Init, then GetEFT() and the Domain calls.
    /// </summary>
    public class TelladorTests : IClassFixture<TelladorTerminal>
    {
        private readonly TelladorTerminal terminal;

        public TelladorTests(TelladorTerminal terminal)
        {
            this.terminal = terminal;
        }

        /// <summary>
        /// A null tty means the shared fixture's link; one test passes the path of its own terminal
        /// instead.
        /// </summary>
        private async Task<EAManagement> StartAsync(string tty = null)
        {
            var id = "test-" + Guid.NewGuid().ToString("N");
            // This EAManagement is only used to write settings. The plugin reads them when it
            // starts, which is why a second instance with the same id is created below.
            var settings = new EAManagement(id).GetSettingsService();
            // UpdateValue returns whether the value was taken, so a refused setting fails here and
            // not later during a transaction. For this plugin, the Connection setting holds the
            // serial port path.
            Assert.True(settings.UpdateValue(SettingType.Connection, tty ?? terminal.Tty));
            Assert.True(settings.UpdateValue(SettingType.TimeoutValue, 10));
            Assert.True(settings.UpdateValue(SettingType.UserName, "cashier1"));
            var eam = new EAManagement(id);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// The TransactionId is "POS-" plus 8 hex digits, so each request has its own id for
        /// lookups by POS id.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = "POS-" + Guid.NewGuid().ToString("N").Substring(0, 8),
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EGP }
        };

        [Fact]
        public async Task PurchaseIsApprovedAndIsFoundAgainAsTheLastTransactionAndByItsPosId()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var request = Purchase(125.50m);
            var response = await eft.PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(125.50m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.EGP, response.AmountBreakdown.CurrencyCode);
            // The terminal's reference must be exactly twelve digits and must appear in the
            // customer receipt text.
            Assert.Matches("^[0-9]{12}$", response.Ids.EFTTransactionId);
            Assert.Contains(response.Ids.EFTTransactionId, response.CustomerReceipt.GetReceiptText());

            // The last transaction carries both the POS id from the request and the terminal's
            // reference.
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(request.TransactionId, last.Ids.TransactionId);
            Assert.Equal(response.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(125.50m, last.AmountBreakdown.TotalAmount);

            // By the POS transaction id alone (no FCRN): the terminal looks it up as an order id.
            var byPosId = await ((IGetTransaction)eft).GetTransactionAsync(new TransactionIdentification { TransactionId = request.TransactionId });
            Assert.Equal(TransactionType.Purchase, byPosId.TransactionType);
            Assert.Equal(125.50m, byPosId.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task RawTransactionByFcrnIsTheTerminalsReply()
        {
            var eft = (await StartAsync()).GetEFT();
            var sale = await ((IPED)eft).PurchaseAsync(Purchase(33m));
            var raw = await ((IGetTransaction)eft).GetRawTransactionAsync(new TransactionIdentification { EFTTransactionId = sale.Ids.EFTTransactionId });
            // The raw result is the terminal's JSON, searched here as plain text for the reference
            // and the amount.
            Assert.Contains($"\"telladorReference\":\"{sale.Ids.EFTTransactionId}\"", raw);
            Assert.Contains("\"amount\":33", raw);
        }

        [Fact]
        public async Task RefundAndVoidGoAgainstTheSaleTheyNameAndAreFoundAsTheLastTransaction()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var sale = await eft.PurchaseAsync(Purchase(40m));
            // Only the terminal's reference is given, so the refund and the void find the sale by
            // it alone.
            var original = new TransactionIdentification { EFTTransactionId = sale.Ids.EFTTransactionId };

            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "R1", OriginalIds = original, AmountBreakdown = new AmountBreakdown { TotalAmount = 15m, CurrencyCode = CurrencyCode.EGP } });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(15m, refund.AmountBreakdown.TotalAmount);
            // The refund gets a reference of its own, different from the sale it refers to.
            Assert.NotEqual(sale.Ids.EFTTransactionId, refund.Ids.EFTTransactionId);
            var lastRefund = await eft.GetLastTransactionAsync();
            Assert.Equal(TransactionType.Refund, lastRefund.TransactionType);
            Assert.Equal(refund.Ids.EFTTransactionId, lastRefund.Ids.EFTTransactionId);

            // The terminal refuses a void of a sale that was partly refunded; its text reaches the caller.
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(new VoidRequest { TransactionId = "V1", OriginalIds = original, AmountBreakdown = new AmountBreakdown { TotalAmount = 40m } }));
            Assert.Contains("cannot be voided", error.ToString());

            // A second sale that is never refunded, so voiding it is expected to succeed.
            var other = await eft.PurchaseAsync(Purchase(9m));
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "V2", OriginalIds = new TransactionIdentification { EFTTransactionId = other.Ids.EFTTransactionId }, AmountBreakdown = new AmountBreakdown { TotalAmount = 9m } });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            var lastVoid = await eft.GetLastTransactionAsync();
            Assert.Equal(TransactionType.Void, lastVoid.TransactionType);
            // The last transaction is the void, and it keeps the POS id "V2" from the void
            // request.
            Assert.Equal("V2", lastVoid.Ids.TransactionId);
        }

        [Fact]
        public async Task ADeclinedSaleIsNotApproved()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // The test expects the 10.51 amount to be declined, with the reason passed through in
            // EftMessage.
            var response = await eft.PurchaseAsync(Purchase(10.51m));
            Assert.NotEqual(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal("Declined by issuer", response.EftMessage);
        }

        [Fact]
        public async Task TerminateDisconnectsTheTerminalAndInitConnectsAgain()
        {
            // A terminal of its own, whose serial traffic socat shows (-v), to see what reaches it.
            var port = StandInPorts.Free();
            // This test runs its own TelladorStandIn, cancelled in the finally block, separate
            // from the shared fixture.
            var cts = new CancellationTokenSource();
            _ = new TelladorStandIn().RunAsync(port, cts.Token);
            var tty = Path.Combine(TestSettingsFolder.Path, "tellador-" + Guid.NewGuid().ToString("N") + ".tty");
            var traffic = new StringBuilder();
            // "-v" makes socat log the data it passes to stderr, which is redirected so the test
            // can read it.
            var socat = Process.Start(new ProcessStartInfo("socat", $"-v pty,link={tty},raw,echo=0 tcp:127.0.0.1:{port}") { UseShellExecute = false, RedirectStandardError = true });
            // A background reader copies stderr into traffic until socat exits, taking the same
            // lock that seen uses.
            _ = Task.Run(() =>
            {
                var buffer = new char[4096];
                for (int read; (read = socat.StandardError.Read(buffer, 0, buffer.Length)) > 0;)
                    lock (traffic) traffic.Append(buffer, 0, read);
            });
            // Counts how often text occurs in the log so far: the log is split on the text and one
            // is subtracted. For example, "a X b X" splits into 3 parts, so the count is 2.
            Func<string, int> seen = text => { lock (traffic) return traffic.ToString().Split(text).Length - 1; };
            try
            {
                for (var i = 0; i < 50 && !File.Exists(tty); i++) Thread.Sleep(50);
                var eam = await StartAsync(tty);
                await eam.TerminateAsync();
                // Waits up to 2.5 s for the terminal's reply to the disconnect to show in the log.
                for (var i = 0; i < 50 && seen("Device disconnected") == 0; i++) await Task.Delay(50);
                // Exactly one disconnect command reached the terminal.
                Assert.Equal(1, seen("COMPORT_DISCONNECT_DEVICE"));

                await eam.InitAsync();
                // One "Terminal ready" comes from the first start in StartAsync, and the second
                // must come from this InitAsync.
                for (var i = 0; i < 50 && seen("Terminal ready") < 2; i++) await Task.Delay(50);
                Assert.Equal(2, seen("Terminal ready"));
                // A purchase after reconnecting shows that the link works again.
                var response = await ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(20m));
                Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            }
            finally
            {
                try { socat.Kill(); } catch (Exception) { }
                cts.Cancel();
            }
        }

        [Fact]
        public async Task LookupsOfUnknownTransactionsFail()
        {
            var eam = await StartAsync();
            var eft = eam.GetEFT();
            // Nothing stored yet: the plugin answers without asking the terminal.
            var none = await Assert.ThrowsAsync<EFTException>(() => ((IPED)eft).GetLastTransactionAsync());
            Assert.Equal(EFTException.EFTErrorCode.TransactionNotFound, none.ErrorCode);

            var unknown = await Assert.ThrowsAsync<EFTException>(() => ((IGetTransaction)eft).GetTransactionAsync(new TransactionIdentification { EFTTransactionId = "000000999999" }));
            // The terminal's text for the unknown reference reaches the caller in the exception.
            Assert.Contains("Transaction not found", unknown.ToString());
        }

        [Fact]
        public async Task AReplyThatReachesTheSerialPortInTwoPiecesIsReadWhole()
        {
            // A terminal whose payment reply reaches the port in two reads, as a long reply does.
            const string reply = "{\"header\":{\"messageCode\":\"payment\",\"status\":{\"statusCode\":1,\"statusDesc\":\"Approved\"}},"
                + "\"body\":{\"amount\":125.5,\"currency\":\"EGP\",\"telladorReference\":\"000000123456\",\"pan\":\"************0010\"}}";
            // A plain TcpListener replaces the TelladorStandIn, so the test decides exactly how
            // the reply is split.
            var listener = new TcpListener(IPAddress.Loopback, StandInPorts.Free());
            listener.Start();
            // For every read from the plugin, the listener sends the reply as its first 60 bytes,
            // then the rest 300 ms later. The reply is ASCII, so the byte count matches the string
            // length.
            var terminal = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    while (await stream.ReadAsync(buffer, 0, buffer.Length) > 0)
                    {
                        var bytes = Encoding.UTF8.GetBytes(reply);
                        await stream.WriteAsync(bytes, 0, 60);
                        await Task.Delay(300);
                        await stream.WriteAsync(bytes, 60, bytes.Length - 60);
                    }
                }
            });
            var tty = Path.Combine(TestSettingsFolder.Path, "tellador-" + Guid.NewGuid().ToString("N") + ".tty");
            // socat links a new pty to the listener's port, the same way the fixture does.
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,link={tty},raw,echo=0 tcp:127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}") { UseShellExecute = false });
            try
            {
                for (var i = 0; i < 50 && !File.Exists(tty); i++) Thread.Sleep(50);
                // The plugin's serial connection class is used directly, without EAManagement, so
                // only the reading of the reply is tested.
                var connection = new ConnectionSerialPort(1) { PortName = tty };
                // Connects to the first entry that Scan returns, and requires the connection to
                // succeed.
                Assert.True(await connection.SetConnected(connection.Scan()[0]));
                // The result must equal the reply exactly, which means both pieces were joined
                // before the call returned.
                Assert.Equal(reply, await connection.SendCommandAndGetResult("{\"header\":{\"messageCode\":\"payment\"}}", 5000));
            }
            finally
            {
                try { socat.Kill(); } catch (Exception) { }
                // Stopping the listener after socat has been killed lets the terminal task end.
                listener.Stop();
            }
        }
    }
}
