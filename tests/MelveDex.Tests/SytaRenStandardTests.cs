/*
 * Runs the SytaRen standard plugin end to end through EAManagement. Each test builds a fresh
 * plugin with NewPluginAsync, casts GetEFT() to the Domain interface it needs, runs a purchase,
 * refund, void, lookup, report or property job, and checks how the terminal's reply is mapped.
 * Settings have to be written before InitAsync, because NewPluginAsync sets the connection, the
 * loopback address and a fresh port first and only then starts the plugin. Two tests listen to
 * ProgressUpdate and poll afterwards, because display lines can arrive on another thread after
 * PurchaseAsync has returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.SytaRen.Standard;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 063: the SytaRen standard plugin as the factory makes it, against the driver replacement
    /// (stubs/PAGAMENTOLib), which answers as the terminal and pushes its display lines to the
    /// plugin's status listener on the TCP calls.
    /// </summary>
    [Collection("PAGAMENTOLib terminal")]
    public class SytaRenStandardTests
    {
        /// <summary>
        /// Shared by every test in the class and advanced with Interlocked, so no two plugins get
        /// the same main port even when tests overlap. Increment returns the new value, so the
        /// first port handed out is 41001.
        /// </summary>
        private static int _nextPort = 41000;

        private static async Task<EAManagement> NewPluginAsync(ConnectionType connection = ConnectionType.TCP)
        {
            // The id is a dashless GUID, so each plugin instance keeps its own settings and none
            // carries values over from another test.
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.Connection, connection);
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, Interlocked.Increment(ref _nextPort));
            // Init comes last so the plugin starts with the connection, address and port written
            // just above.
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// TransactionId is the first 10 hex digits of a new GUID, so each request carries a
        /// different id, which the response must echo back at the TransactionId assertion.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR }
        };

        /// <summary>
        /// Attribute arguments cannot be decimal in C#, so each row gives the amount as a double;
        /// the body converts it to decimal. The test expects the 12.51 row to be declined with
        /// ResultCode.Error and the other rows approved.
        /// </summary>
        [Theory]
        [InlineData(ConnectionType.TCP, 40, AuthorizationStatus.Approved, ResultCode.Success, EFTVerificationMethod.OnlinePIN)]
        [InlineData(ConnectionType.USB, 40, AuthorizationStatus.Approved, ResultCode.Success, EFTVerificationMethod.OnlinePIN)]
        [InlineData(ConnectionType.TCP, 20, AuthorizationStatus.Approved, ResultCode.Success, EFTVerificationMethod.OfflinePIN)]
        [InlineData(ConnectionType.TCP, 12.51, AuthorizationStatus.Declined, ResultCode.Error, EFTVerificationMethod.OfflinePIN)]
        public async Task Purchase_MapsTheTerminalReply(ConnectionType connection, double amount, AuthorizationStatus status, ResultCode result, EFTVerificationMethod method)
        {
            var eft = (IPED)(await NewPluginAsync(connection)).GetEFT();
            var request = Purchase((decimal)amount);

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(result, response.ResultCode);
            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(method, response.VerificationMethod);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            // The comparison uses the same double-to-decimal conversion as the request, so 12.51
            // is compared as 12.51m on both sides.
            Assert.Equal((decimal)amount, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.EUR, response.AmountBreakdown.CurrencyCode);
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            // The EFT transaction id and the date-time come from the terminal's reply, so the test
            // only checks that they are filled in.
            Assert.False(string.IsNullOrEmpty(response.Ids.EFTTransactionId));
            Assert.False(string.IsNullOrEmpty(response.Ids.TransactionDateTime));
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line.StartsWith("AMOUNT EUR"));
        }

        [Fact]
        public async Task Purchase_OverTcp_ForwardsTheTerminalDisplay()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var updates = new List<string>();
            // The handler can be called on the status listener's thread while the test reads the
            // list, so every add and every read takes the same lock.
            eft.ProgressUpdate += m => { lock (updates) updates.Add(m); };

            await eft.PurchaseAsync(Purchase(30m));
            // The display line can arrive after PurchaseAsync has returned. The loop checks up to
            // 60 times, 50 ms apart (about 3 s), and stops as soon as the line has been seen.
            bool Shown() { lock (updates) return updates.Any(m => m.Contains("INSERT CARD")); }
            for (var i = 0; i < 60 && !Shown(); i++)
            {
                await Task.Delay(50);
            }

            lock (updates)
            {
                Assert.Contains(updates, m => m.Contains("INSERT CARD"));
            }
        }

        [Fact]
        public async Task Purchase_OverTcp_ForwardsAStatusMessageThatComesInSeveralReadsWhole()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var updates = new List<string>();
            // Stays null until the handler sees "Sending request". If that message never comes,
            // the first Write below throws and the test fails.
            System.Net.Sockets.TcpClient sender = null;
            eft.ProgressUpdate += m =>
            {
                lock (updates) updates.Add(m);
                // Connected here, before the driver sends its own lines, so the status listener serves this sender first.
                if (m == "Sending request") sender = new System.Net.Sockets.TcpClient("127.0.0.1", 2570);
            };
            // By the time this returns, the handler has opened its own connection to the status
            // listener on port 2570.
            await eft.PurchaseAsync(Purchase(30m));
            // The line is 309 characters long, so it must be passed on whole even though it is
            // much longer than the other lines.
            var longLine = "APPROVED " + new string('-', 300);
            // Disposing the client after the three writes closes the connection to the status
            // listener.
            using (sender)
            {
                // The three writes are 100 ms apart. The long line goes in one write, but "PLEASE
                // WAIT" is split across two, so the listener must hold "PLEASE " until "WAIT\r\n"
                // arrives and the CRLF ends the message.
                foreach (var piece in new[] { longLine + "\r\n", "PLEASE ", "WAIT\r\n" })
                {
                    sender.GetStream().Write(System.Text.Encoding.ASCII.GetBytes(piece));
                    await Task.Delay(100);
                }
            }
            bool Shown() { lock (updates) return updates.Contains("PLEASE WAIT"); }
            for (var i = 0; i < 60 && !Shown(); i++)
            {
                await Task.Delay(50);
            }

            lock (updates)
            {
                // The filter keeps any update that is the long line, contains PLEASE or WAIT, or
                // starts with dashes. A fragment such as "PLEASE " on its own, or the long line
                // broken into pieces, would add an entry and fail the comparison. Only the two
                // whole lines, in this order, pass.
                Assert.Equal(new[] { longLine, "PLEASE WAIT" }, updates.Where(m => m == longLine || m.Contains("PLEASE") || m.Contains("WAIT") || m.StartsWith("---")));
            }
        }

        [Fact]
        public async Task Refund_ReferencedMayNotExceedTheOriginal()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(50m));

            // The local function captures the purchase's ids, so both refunds point at the same 50
            // EUR sale. Their ids become "R20" and "R60".
            RefundRequest Refund(decimal amount) => new RefundRequest
            {
                TransactionId = "R" + amount,
                OriginalIds = purchase.Ids,
                AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR }
            };
            var partial = await eft.RefundAsync(Refund(20m));
            // 60 is more than the 50 of the original sale, and more than the 30 left after the
            // first refund, so the test expects it to be declined.
            var tooMuch = await eft.RefundAsync(Refund(60m));

            Assert.Equal(AuthorizationStatus.Approved, partial.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, partial.TransactionType);
            Assert.Equal(20m, partial.AmountBreakdown.TotalAmount);
            Assert.Equal(AuthorizationStatus.Declined, tooMuch.AuthorizationStatus);
        }

        [Fact]
        public async Task Void_ReversesTheOriginalOnce()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(45m));
            var voidRequest = new VoidRequest
            {
                TransactionId = "V1",
                OriginalIds = purchase.Ids,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 45m, CurrencyCode = CurrencyCode.EUR }
            };

            var reversed = await eft.VoidAsync(voidRequest);
            // The very same request is sent again, and the test expects the second reversal of the
            // same sale to be declined.
            var again = await eft.VoidAsync(voidRequest);

            Assert.Equal(AuthorizationStatus.Approved, reversed.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, reversed.TransactionType);
            Assert.Equal(45m, reversed.AmountBreakdown.TotalAmount);
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
        }

        [Fact]
        public async Task LastTransaction_ReadsTheReprint()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(33.5m));

            var last = await eft.GetLastTransactionAsync();
            // The raw data is expected to be text that contains the terminal's id for the purchase
            // made above.
            var raw = await eft.GetLastRawTransactionDataAsync();

            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(33.5m, last.AmountBreakdown.TotalAmount);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
            Assert.Contains(purchase.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task Reports_XShowsTheTotalsAndZClosesThem()
        {
            // The plugin object from GetEFT() is cast to IReport for the reports and to IPED for
            // the purchases.
            var eft = (IReport)(await NewPluginAsync(ConnectionType.USB)).GetEFT();
            // A Z report first clears any totals already on the terminal, so the X report counts
            // only the two purchases below: 10 + 5 gives "PURCHASE 2 15.00 EUR".
            var before = await eft.ZReportAsync();
            await ((IPED)eft).PurchaseAsync(Purchase(10m));
            await ((IPED)eft).PurchaseAsync(Purchase(5m));

            var x = await eft.XReportAsync();
            var z = await eft.ZReportAsync();
            // This X report comes after the Z report, so its totals are expected to be back at
            // zero.
            var after = await eft.XReportAsync();

            Assert.Equal(ReceiptType.XReport, x.Receipt.ReceiptType);
            Assert.Contains(x.Receipt.Lines, l => l.Line == "PURCHASE 2 15.00 EUR");
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            Assert.Contains(z.Receipt.Lines, l => l.Line == "PURCHASE 2 15.00 EUR");
            Assert.Contains(after.Receipt.Lines, l => l.Line == "PURCHASE 0 0.00 EUR");
        }

        [Fact]
        public async Task Properties_ShowOfflineTransactionsUntilRealigned()
        {
            var eam = await NewPluginAsync(ConnectionType.USB);
            await ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(12m));

            var before = await eam.GetPropertiesAsync();
            // UpdateAsync(null) realigns the terminal, after which the status is expected to say
            // that no off-line transactions are left.
            await eam.UpdateAsync(null);
            var after = await eam.GetPropertiesAsync();

            Assert.Equal("Off-line Transactions present", before[EAMProperties.Status]);
            Assert.False(string.IsNullOrEmpty(before[EAMProperties.SerialNumber]));
            Assert.Equal("No off-line transactions", after[EAMProperties.Status]);
        }

        [Fact]
        public async Task Properties_BeforeInit_AreACommunicationFailure()
        {
            // InitAsync is never called on this instance, so the property query is expected to
            // fail with CommunicationFailure instead of returning values.
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));

            var error = await Assert.ThrowsAsync<EAException>(() => eam.GetPropertiesAsync());

            Assert.Equal(EAException.EAErrorCode.CommunicationFailure, error.ErrorCode);
        }
    }
}
