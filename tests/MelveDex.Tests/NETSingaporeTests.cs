/*
 * Runs the NETS Singapore payment plugin against a local NETSingaporeStandIn server, over TCP and
 * over an emulated serial line, and checks how purchases, refunds, voids, last-transaction
 * recovery and X and Z reports come back parsed. Each test gets a fresh class instance, so
 * InitializeAsync starts a new server on a free port and a new, initialised plugin for that test
 * alone, and DisposeAsync tears both down. An entry in AdditionalData picks one of two banks per
 * request, and many tests run the same operation once for each bank. Transaction ids come from one
 * shared 12-digit counter, so no two requests reuse an ECR reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.NETSingapore;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The plugin tells the terminal's ACK from its reply by timing alone (each read ends when no
    /// more bytes are waiting), so these tests run alone, not beside other busy tests.
    /// </summary>
    [CollectionDefinition("NETSingapore", DisableParallelization = true)]
    public class NETSingaporeCollection
    {
    }

    /// <summary>
    /// The NETS Singapore plugin (052) over TCP through EAManagement → GetEFT against its stand-in
    /// (NETS and OCBC banks). The connection type is read when the plugin is made, so the settings are set
    /// first and the plugin made again, as a host restarting it would.
    /// </summary>
    [Collection("NETSingapore")]
    public class NETSingaporeTests : IAsyncLifetime
    {
        /// <summary>
        /// Cancels every server task started in this instance, including extra servers that a test
        /// starts with this token.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        /// <summary>
        /// Kept so DisposeAsync can wait for the server loop to end after cancelling it.
        /// </summary>
        private Task _standIn;
        private EAManagement _eam;
        private EFT _eft;
        /// <summary>
        /// Starts at a 12-digit value, so incremented ids stay 12 digits long until 999999999999.
        /// The refusal test shows that a 3-character id is rejected. The field is static, so the
        /// count carries over from one test instance to the next.
        /// </summary>
        private static long _ecn = 100000000000;

        /// <summary>
        /// The server is started before the plugin is made and initialised, so that Init can
        /// connect. The assertion stops every test early if the TCP link did not come up.
        /// </summary>
        public async Task InitializeAsync()
        {
            var port = StandInPorts.Free();
            // Not awaited, because RunAsync runs until the token is cancelled.
            _standIn = new NETSingaporeStandIn().RunAsync(port, _stop.Token);
            _eam = TcpPlugin(port);
            await _eam.InitAsync();
            Assert.Equal(ConnectionStatus.Active, await _eam.GetConnectionStatusAsync());
            // The EFT object is fetched once here and shared by every operation in the test.
            _eft = (EFT)_eam.GetEFT();
        }

        /// <summary>
        /// The plugin is terminated first, so it closes its side of the link while the server is
        /// still listening. Cancelling then ends the server loop. Any exception from that task,
        /// cancellation included, is swallowed so teardown still finishes.
        /// </summary>
        public async Task DisposeAsync()
        {
            await _eam.TerminateAsync();
            _stop.Cancel();
            try { await _standIn; } catch { }
        }

        /// <summary>
        /// Interlocked keeps ids unique even if two callers ever draw at the same moment. The first
        /// id drawn is 100000000001.
        /// </summary>
        private static string Ecn() => Interlocked.Increment(ref _ecn).ToString();

        /// <summary>
        /// The default tender is Unknown and the currency is always SGD. With no AdditionalData,
        /// the plugin routes the request to its default bank.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, TenderType tender = TenderType.Unknown) => new PurchaseRequest
        {
            TransactionId = Ecn(),
            TenderType = tender,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.SGD },
        };

        /// <summary>
        /// Builds a single-entry AdditionalData list. Tests use it to choose a bank, and also to
        /// pass keys and values in odd cases to check matching.
        /// </summary>
        private static List<AdditionalData> Bank(string key, string value) =>
            new List<AdditionalData> { new AdditionalData { Key = key, Value = value } };

        /// <summary>
        /// The same request as Purchase, with the bank entry set to the second bank's value.
        /// </summary>
        private static PurchaseRequest OcbcPurchase(decimal amount, TenderType tender = TenderType.Unknown)
        {
            var request = Purchase(amount, tender);
            request.AdditionalData = Bank("BANK", "OCBC");
            return request;
        }

        /// <summary>A plugin over TCP to 127.0.0.1 on the given port, made after its settings are set.</summary>
        private static EAManagement TcpPlugin(int port)
        {
            // A fresh GUID in the id keeps each plugin's settings and stored last transaction
            // apart from every other plugin in the run.
            var id = "nets-test-" + Guid.NewGuid().ToString("N");
            // The settings are written through one EAManagement and read by a second one with the
            // same id. That second one is returned, so its connection type is ETH from the start.
            var settings = new EAManagement(id).GetSettingsService();
            settings.UpdateValue(SettingType.Connection, "ETH");
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            return new EAManagement(id);
        }

        /// <summary>The status is the one Init and Terminate left (a failed connect, a closed link); asking for it raises no event.</summary>
        [Fact]
        public async Task ConnectionStatus_AfterAFailedConnectOrTerminate_IsNotActive()
        {
            var raised = new List<ConnectionStatus>();
            // No server listens on this freshly chosen port, so Init cannot connect.
            var unreachable = TcpPlugin(StandInPorts.Free());
            await unreachable.InitAsync();
            // The handlers are attached only after Init and Terminate have run, so anything added
            // to raised could come only from the status queries that follow.
            unreachable.ConnectionStatusChanged += s => raised.Add(s);
            Assert.Equal(ConnectionStatus.Undefined, await unreachable.GetConnectionStatusAsync());

            await _eam.TerminateAsync();
            _eam.ConnectionStatusChanged += s => raised.Add(s);
            // _eam is terminated again in DisposeAsync after this test.
            Assert.Equal(ConnectionStatus.UnInitialised, await _eam.GetConnectionStatusAsync());
            Assert.Empty(raised);
        }

        /// <summary>Each plugin keeps its own last bank: a NETS sale on another terminal leaves this one's OCBC recovery as it was.</summary>
        [Fact]
        public async Task LastTransaction_Ocbc_IsNotTakenOverByAnotherPluginsBank()
        {
            var sale = await _eft.PurchaseAsync(OcbcPurchase(8.80m));
            var port = StandInPorts.Free();
            // The second server shares _stop, so DisposeAsync cancels it along with the first.
            var otherStandIn = new NETSingaporeStandIn().RunAsync(port, _stop.Token);
            var other = TcpPlugin(port);
            await other.InitAsync();
            try
            {
                // This sale goes to the default bank on another plugin. Only then is this plugin's
                // recovery read, so the test can tell whether the other plugin's bank leaked into
                // this one.
                var otherSale = await ((EFT)other.GetEFT()).PurchaseAsync(Purchase(7m));
                Assert.Equal(AuthorizationStatus.Approved, otherSale.AuthorizationStatus);

                var last = await _eft.GetLastTransactionAsync();
                // The recovered entry must still be the 8.80 second-bank sale made on _eft, not
                // the 7.00 sale made on the other plugin.
                Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
                Assert.Equal(8.80m, last.AmountBreakdown.TotalAmount);
                Assert.Contains(last.AdditionalData, d => d.Key == "Bank" && d.Value == "OCBC");
            }
            finally
            {
                await other.TerminateAsync();
            }
        }

        /// <summary>
        /// Each row pairs the tender that was sent with the tender expected back. The two are equal
        /// in every row, so the tender is passed through unchanged.
        /// </summary>
        [Theory]
        [InlineData(TenderType.Unknown, TenderType.Unknown)]
        [InlineData(TenderType.MOTO, TenderType.MOTO)]
        [InlineData(TenderType.Credit, TenderType.Credit)]
        public async Task Purchase_CardMotoOrCup_IsApprovedAndParsed(TenderType tender, TenderType expected)
        {
            var request = Purchase(12.50m, tender);
            var response = await _eft.PurchaseAsync(request);

            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(12.50m, response.AmountBreakdown.TotalAmount);
            // The ECR reference sent as TransactionId is echoed back in the response ids.
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            // The terminal's own transaction id is six characters long. Later tests pass it back
            // through OriginalIds to void or refund.
            Assert.Equal(6, response.Ids.EFTTransactionId.Length);
            Assert.Equal("APPROVED", response.EftMessage);
            Assert.Equal(expected, response.TenderType);
            // The card number comes back masked: the first four digits are kept, eight asterisks
            // follow, and the last four digits are kept.
            Assert.Matches(@"^4761\*{8}\d{4}$", response.CardDetails.CardNumber);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.StartsWith("Approval Code:"));
            Assert.Equal(ReceiptType.Customer, response.CustomerReceipt.ReceiptType);
            Assert.Equal(ReceiptType.Merchant, response.MerchantReceipt.ReceiptType);
        }

        [Fact]
        public async Task Purchase_WithCashback_CarriesTheCashback()
        {
            var request = Purchase(30m);
            // Cashback is set on the same breakdown after Purchase builds it. The response must
            // carry 30 as the total and 5 as the cashback, unchanged.
            request.AmountBreakdown.CashbackAmount = 5m;
            var response = await _eft.PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(30m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(5m, response.AmountBreakdown.CashbackAmount);
        }

        [Fact]
        public async Task Purchase_HostDeclined_IsASuccessfulExchangeThatWasDeclined()
        {
            // The test relies on the server declining this amount. ResultCode stays Success
            // because the exchange itself finished, while AuthorizationStatus carries the host's
            // decline.
            var response = await _eft.PurchaseAsync(Purchase(3.13m));
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task Purchase_TransactionIdNotTwelveLong_IsRefused()
        {
            var request = Purchase(1m);
            // A 3-character id stands in for any length other than 12, which the counter
            // guarantees for the other tests.
            request.TransactionId = "123";
            var ex = await Assert.ThrowsAsync<EFTException>(() => _eft.PurchaseAsync(request));
            Assert.Equal("Could not parse the request", ex.Message);
        }

        [Fact]
        public async Task Refund_Moto_OfAMotoSale_AndOnlyMoto()
        {
            // A 20.00 MOTO sale is refunded in part, 5.00, by pointing OriginalIds at its ids.
            var sale = await _eft.PurchaseAsync(Purchase(20m, TenderType.MOTO));
            var refund = await _eft.RefundAsync(new RefundRequest
            {
                TransactionId = Ecn(),
                TenderType = TenderType.MOTO,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.SGD },
                OriginalIds = sale.Ids,
            });
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(5m, refund.AmountBreakdown.TotalAmount);

            // The same original refunded with a Credit tender must raise EFTException instead of
            // returning a response.
            await Assert.ThrowsAsync<EFTException>(() => _eft.RefundAsync(new RefundRequest
            {
                TransactionId = Ecn(),
                TenderType = TenderType.Credit,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.SGD },
                OriginalIds = sale.Ids,
            }));
        }

        [Fact]
        public async Task Void_ByStan_Once()
        {
            // The sale's ids, including its six-character terminal id, are what the void points
            // at.
            var sale = await _eft.PurchaseAsync(Purchase(30m));
            var request = new VoidRequest
            {
                TransactionId = Ecn(),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 30m, CurrencyCode = CurrencyCode.SGD },
                OriginalIds = sale.Ids,
            };
            var voided = await _eft.VoidAsync(request);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            // A new ECR reference makes the second void a new request for the same original, not a
            // resend. The server declines it because that sale is already voided.
            request.TransactionId = Ecn();
            Assert.Equal(AuthorizationStatus.Declined, (await _eft.VoidAsync(request)).AuthorizationStatus);
        }

        [Fact]
        public async Task LastTransaction_RepeatsTheLastReply()
        {
            var sale = await _eft.PurchaseAsync(Purchase(7m));
            // Called right after the sale, so the stored last reply is that sale's reply. Its
            // terminal id and amount must match.
            var last = await _eft.GetLastTransactionAsync();
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(7m, last.AmountBreakdown.TotalAmount);
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
        }

        [Fact]
        public async Task XReport_PreSettlementTotals()
        {
            // The server is fresh for this test, so the totals cover only these two sales: count 2
            // and amount 10.00 + 2.50 = 12.50.
            await _eft.PurchaseAsync(Purchase(10m));
            await _eft.PurchaseAsync(Purchase(2.50m));
            var report = await _eft.XReportAsync();
            // Null lines are turned into empty strings so that StartsWith and IndexOf can be used
            // on every line.
            var lines = report.Receipt.Lines.Select(l => l.Line ?? "").ToList();
            Assert.Contains(lines, l => l.StartsWith("NETS PreSettlement Result"));
            Assert.Contains(lines, l => l.StartsWith("NETS Purchase Count:") && l.EndsWith("2"));
            Assert.Contains(lines, l => l.StartsWith("NETS Purchase Amount:") && l.EndsWith("12.50"));
            // Only NETS is asked; the OCBC half says it has no pre-settlement.
            Assert.Equal("Not available.", lines[lines.IndexOf("OCBC PreSettlement Result: ") + 1]);
        }
        /// <summary>
        /// Runs the second bank's purchase with and without a Credit tender. In both rows the
        /// tender comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData(TenderType.Unknown, TenderType.Unknown)]
        [InlineData(TenderType.Credit, TenderType.Credit)]
        public async Task Purchase_Ocbc_IsApprovedAndParsedFromTheFixedWidthReply(TenderType tender, TenderType expected)
        {
            var request = OcbcPurchase(12.34m, tender);
            var response = await _eft.PurchaseAsync(request);

            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.SGD, response.AmountBreakdown.CurrencyCode);
            // The ECR reference goes out padded to 20 and comes back trimmed.
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            Assert.Matches(@"^\d{6}$", response.Ids.EFTTransactionId);
            // The server reports batch 000001 for a new batch.
            Assert.Equal("000001", response.Ids.BatchNumber);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
            Assert.Matches(@"^4761\*{8}\d{4}$", response.CardDetails.CardNumber);
            Assert.Equal(expected, response.TenderType);
            // The verification method is read from the second bank's reply and mapped to
            // OnlinePIN.
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            // RT, AL and TR are the tag(2) + length(3) + value blocks after the fixed fields.
            Assert.Equal("APPROVED", response.EftMessage);
            Assert.Contains(response.AdditionalData, d => d.Key == "Bank" && d.Value == "OCBC");
            var lines = response.MerchantReceipt.Lines.Select(l => l.Line).ToList();
            // The application id printed on the merchant receipt is checked against the value the
            // server sends.
            Assert.Contains(lines, l => l.StartsWith("App ID:") && l.EndsWith("A0000000031010"));
            // The invoice number printed on the receipt is the same value returned as the terminal
            // transaction id, which is what the void by invoice number sends back.
            Assert.Contains(lines, l => l.StartsWith("Invoice Number:") && l.EndsWith(response.Ids.EFTTransactionId));
            Assert.Equal(ReceiptType.Customer, response.CustomerReceipt.ReceiptType);
        }

        /// <summary>Any code but 00 and TA is a decline with receipts; TA (cancelled) gets no receipts and no bank tag.</summary>
        [Theory]
        [InlineData(3.13, AuthorizationStatus.Declined, true)]
        [InlineData(3.14, AuthorizationStatus.WaitingForInput, false)]
        public async Task Purchase_OcbcNotApproved(double amount, AuthorizationStatus expected, bool hasReceipts)
        {
            // xUnit attributes cannot hold decimal constants, so the amounts come in as double and
            // are cast back. 3.13 and 3.14 turn back into exact decimals.
            var response = await _eft.PurchaseAsync(OcbcPurchase((decimal)amount));
            Assert.Equal(expected, response.AuthorizationStatus);
            // Receipts and the bank tag appear or disappear together: both are present for the
            // decline and both are absent for the cancelled case.
            Assert.Equal(hasReceipts, response.CustomerReceipt.Lines.Count > 0);
            Assert.Equal(hasReceipts, response.AdditionalData.Any(d => d.Key == "Bank" && d.Value == "OCBC"));
        }

        /// <summary>The bank key and value are read in any case; anything but OCBC goes to NETS.</summary>
        [Theory]
        [InlineData("BANK", "OCBC", "OCBC")]
        [InlineData("bank", "ocbc", "OCBC")]
        [InlineData("BANK", "NETS", "NETS")]
        [InlineData("ACQUIRER", "OCBC", "NETS")]
        public async Task Purchase_BankChosenByAdditionalData(string key, string value, string bank)
        {
            // Any key other than BANK, in any letter case, is ignored. The ACQUIRER row therefore
            // falls back to the default bank even though its value names the second bank.
            var request = Purchase(4m);
            request.AdditionalData = Bank(key, value);
            var response = await _eft.PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            // The bank tag in the response always uses the upper-case name, whatever case the
            // request used. Single also checks that exactly one Bank entry comes back.
            Assert.Equal(bank, response.AdditionalData.Single(d => d.Key == "Bank").Value);
        }

        [Fact]
        public async Task Refund_Ocbc_NeedsNoOriginal()
        {
            // No OriginalIds and no sale beforehand: on the second bank a refund stands alone.
            var refund = await _eft.RefundAsync(new RefundRequest
            {
                TransactionId = Ecn(),
                TenderType = TenderType.Credit,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 6m, CurrencyCode = CurrencyCode.SGD },
                AdditionalData = Bank("BANK", "OCBC"),
            });
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(6m, refund.AmountBreakdown.TotalAmount);
            Assert.Contains(refund.AdditionalData, d => d.Key == "Bank" && d.Value == "OCBC");
        }

        [Fact]
        public async Task Void_Ocbc_ByInvoiceNumber_Once()
        {
            var sale = await _eft.PurchaseAsync(OcbcPurchase(15m));
            // Only the terminal transaction id of the original is copied, which is enough for the
            // second bank to find the sale by invoice number.
            var request = new VoidRequest
            {
                TransactionId = Ecn(),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 15m, CurrencyCode = CurrencyCode.SGD },
                OriginalIds = new TransactionIdentification { EFTTransactionId = sale.Ids.EFTTransactionId },
                AdditionalData = Bank("BANK", "OCBC"),
            };
            var voided = await _eft.VoidAsync(request);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            // As in the default-bank void, a new ECR reference makes the second attempt a fresh
            // request. It is declined because the sale is already voided.
            request.TransactionId = Ecn();
            Assert.Equal(AuthorizationStatus.Declined, (await _eft.VoidAsync(request)).AuthorizationStatus);
        }

        /// <summary>OCBC recovery sends the stored request again; the terminal answers it as before, not as a new sale.</summary>
        [Fact]
        public async Task LastTransaction_Ocbc_RepeatsTheStoredRequest()
        {
            var sale = await _eft.PurchaseAsync(OcbcPurchase(8.80m));
            var last = await _eft.GetLastTransactionAsync();
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            // The ECR reference must also match, which shows that the recovered reply answers the
            // original request and not a new one.
            Assert.Equal(sale.Ids.TransactionId, last.Ids.TransactionId);
            Assert.Equal(8.80m, last.AmountBreakdown.TotalAmount);
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
            Assert.Contains(last.AdditionalData, d => d.Key == "Bank" && d.Value == "OCBC");
        }

        /// <summary>The Z report settles NETS, then OCBC, and joins the two; an empty OCBC batch is NU.</summary>
        [Fact]
        public async Task ZReport_SettlesBothBanks_ThenOcbcBatchIsEmpty()
        {
            // One sale on the default bank; then two sales (20.00 and 5.50) and one refund (2.00)
            // on the second bank.
            await _eft.PurchaseAsync(Purchase(10m));
            await _eft.PurchaseAsync(OcbcPurchase(20m));
            await _eft.PurchaseAsync(OcbcPurchase(5.50m));
            await _eft.RefundAsync(new RefundRequest
            {
                TransactionId = Ecn(),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 2m, CurrencyCode = CurrencyCode.SGD },
                AdditionalData = Bank("BANK", "OCBC"),
            });

            var lines = (await _eft.ZReportAsync()).Receipt.Lines.Select(l => l.Line ?? "").ToList();
            var ocbc = lines.IndexOf("OCBC Settlement Result: ");
            // The default bank's section must open the report at index 0, and the second bank's
            // header must come after it.
            Assert.True(lines.IndexOf("NETS Settlement Result: ") == 0 && ocbc > 0);
            // Only lines before the second bank's header are searched, so a count line in the
            // second bank's section cannot satisfy the check.
            Assert.Contains(lines.Take(ocbc), l => l.StartsWith("NETS Purchase Count:") && l.EndsWith("1"));
            Assert.Equal("Settlement Complete", lines[ocbc + 1]);
            // Second-bank totals from the setup: 2 sales adding up to 20.00 + 5.50 = 25.50, and 1
            // refund of 2.00.
            Assert.Contains(lines, l => l.StartsWith("OCBC Sale count:") && l.EndsWith("2"));
            Assert.Contains(lines, l => l.StartsWith("OCBC Sale amount:") && l.EndsWith("25.50"));
            Assert.Contains(lines, l => l.StartsWith("OCBC Refund count:") && l.EndsWith("1"));
            Assert.Contains(lines, l => l.StartsWith("OCBC Refund amount:") && l.EndsWith("2.00"));

            // The first Z report closed both batches, so a second one finds nothing to settle and
            // prints no second-bank sale totals.
            lines = (await _eft.ZReportAsync()).Receipt.Lines.Select(l => l.Line ?? "").ToList();
            Assert.Contains("No settlement. All batches empty.", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("OCBC Sale count:"));
        }
    }
}

namespace MelveDex.Tests
{
    /// <summary>
    /// The plugin in RS232 mode: its serial-port setting (COMnn, as the settings service demands) names
    /// one end of a virtual serial pair made by socat (a pty linked as COMnn in the working folder,
    /// where the serial port opens it), whose other end is the stand-in's loopback port. Over serial both banks' frames are
    /// STX, length, data, ETX, LRC, and the plugin checks the reply's LRC and acknowledges it.
    /// </summary>
    [Collection("NETSingapore")]
    public class NETSingaporeSerialTests : IAsyncLifetime
    {
        /// <summary>
        /// Cancels the server loop, which DisposeAsync waits on after the serial link is torn down.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private Task _standIn;
        /// <summary>
        /// socat holds the pseudo-terminal that the plugin opens as its serial port. It must be
        /// killed and its link file removed on teardown.
        /// </summary>
        private Process _socat;
        private string _portName;
        private EAManagement _eam;

        /// <summary>
        /// The serial link is built in order: first the server, then socat, which joins a new pty
        /// to the server's TCP port, then the plugin settings that name the pty link, and only then
        /// Init. If Init ran before the link existed, the port could not be opened.
        /// </summary>
        public async Task InitializeAsync()
        {
            var port = StandInPorts.Free();
            _standIn = new NETSingaporeStandIn().RunAsync(port, _stop.Token);
            var random = new Random();
            // Picks COM10 to COM99 and tries again while a file of that name exists in the working
            // folder, so a link left over from another run is not reused.
            do _portName = "COM" + random.Next(10, 100);
            while (File.Exists(_portName));
            var tty = Path.Combine(Directory.GetCurrentDirectory(), _portName);
            // raw and echo=0 keep the pty from changing or echoing bytes. retry=20 and
            // interval=0.1 let socat keep trying the TCP side for about two seconds while the
            // server starts listening.
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,link={tty},raw,echo=0 tcp:127.0.0.1:{port},retry=20,interval=0.1") { UseShellExecute = false });
            // Waits up to 50 × 50 ms, about 2.5 seconds, for socat to create the link. If it never
            // appears the loop ends anyway, and Init is left to fail.
            for (var i = 0; i < 50 && !File.Exists(tty); i++) await Task.Delay(50);
            var id = "nets-serial-" + Guid.NewGuid().ToString("N");
            var settings = new EAManagement(id).GetSettingsService();
            settings.UpdateValue(SettingType.Connection, "RS232");
            // The port name set here is the bare COMnn name, not the full path of the link.
            settings.UpdateValue(SettingType.SerialNumber, _portName);
            settings.UpdateValue(SettingType.BaudRate, 9600);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            _eam = new EAManagement(id);
            await _eam.InitAsync();
        }

        /// <summary>
        /// The order matters. The plugin closes the serial port first; socat is then stopped and
        /// its link deleted so the name is free again; the server is cancelled last.
        /// </summary>
        public async Task DisposeAsync()
        {
            await _eam.TerminateAsync();
            // An InvalidOperationException from Kill is ignored so that the link file and the
            // server are still cleaned up.
            try { _socat.Kill(); _socat.WaitForExit(2000); } catch (InvalidOperationException) { }
            File.Delete(Path.Combine(Directory.GetCurrentDirectory(), _portName));
            _stop.Cancel();
            try { await _standIn; } catch { }
        }

        [Theory]
        [InlineData("NETS")]
        [InlineData("OCBC")]
        public async Task Purchase_OverSerial(string bank)
        {
            var request = new PurchaseRequest
            {
                TransactionId = DateTime.UtcNow.Ticks.ToString().Substring(6, 12),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 9.90m, CurrencyCode = CurrencyCode.SGD },
                AdditionalData = new List<AdditionalData> { new AdditionalData { Key = "BANK", Value = bank } },
            };
            var response = await ((EFT)_eam.GetEFT()).PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(9.90m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            // The bank tag must name the bank the request chose, which shows the request crossed
            // the serial link to the matching branch of the server.
            Assert.Equal(bank, response.AdditionalData.Single(d => d.Key == "Bank").Value);
        }
    }
}
