/*
 * Runs the SOAP payment plugin against an in-process ECR web service on a loopback port. The
 * constructor starts the service, Dispose cancels it, and StartAsync configures and initialises a
 * plugin for each test. The tests cover purchase, refund, void, last-transaction enquiry, X and Z
 * reports, a failed settlement, a decline and a void with no original ids. Transaction references
 * come from one static counter, so every request in the run gets a different number.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Apex;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 032 (Apex): each job through EAManagement → GetEFT() → the Domain interfaces, against the
    /// apex stand-in (the ECR web interface's SOAP service over http) on a free loopback port. The
    /// plugin builds its SOAP client when it is made, so the endpoint is saved first, as a run
    /// would have it from an earlier start.
    /// </summary>
    public class ApexTests : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;
        /// <summary>
        /// Static, so references keep rising across the per-test instances. The first reference
        /// issued is 9001.
        /// </summary>
        private static int reference = 9000;

        public ApexTests()
        {
            port = StandInPorts.Free();
            _ = new StandIns.ApexStandIn().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        private async Task<IEFT> StartAsync()
        {
            string id = "test-" + Guid.NewGuid().ToString("N");
            // This throwaway EAManagement only writes the settings under id. The instance created
            // below with the same id is the one that is initialised, and it reads those settings.
            var settings = new EAManagement(id).GetSettingsService();
            settings.UpdateValue(SettingType.Endpoint, $"http://127.0.0.1:{port}/EcrWebInterface/EcrComInterface.svc");
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            settings.UpdateValue(SettingType.MerchantID, "M1");
            settings.UpdateValue(SettingType.TerminalID, "T1");
            var eam = new EAManagement(id);
            await eam.InitAsync();
            return eam.GetEFT();
        }

        /// <summary>
        /// Interlocked.Increment returns the new value atomically, so two calls never get the same
        /// reference.
        /// </summary>
        private static string NextReference() => Interlocked.Increment(ref reference).ToString();

        private static PurchaseRequest Purchase(decimal total) => new PurchaseRequest
        {
            TransactionId = NextReference(),
            AmountBreakdown = new AmountBreakdown { TotalAmount = total, CurrencyCode = CurrencyCode.EUR }
        };

        [Fact]
        public async Task Purchase_is_approved_with_the_terminal_ids_and_receipt()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(15.25m));

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(15.25m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.EUR, response.AmountBreakdown.CurrencyCode);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            Assert.Equal("476173******0119", response.CardDetails.CardNumber);
            // AdditionalId holds JSON text with an InvoiceId field. The void test sends these ids
            // back so the service can find the sale.
            Assert.Contains("\"InvoiceId\"", response.Ids.AdditionalId);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.Contains("AMOUNT 15.25"));
        }

        [Fact]
        public async Task Refund_is_approved()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.RefundAsync(new RefundRequest { TransactionId = NextReference(), AmountBreakdown = new AmountBreakdown { TotalAmount = 4m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
        }

        [Fact]
        public async Task Void_reverses_the_sale_its_invoice_names_once()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(9m));
            // A local function, so each void gets a fresh reference while naming the same sale and
            // amount.
            VoidRequest Void() => new VoidRequest { TransactionId = NextReference(), OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 9m, CurrencyCode = CurrencyCode.EUR } };

            var voided = await eft.VoidAsync(Void());
            // Voiding the same sale a second time does not throw. It returns ResultCode.Error with
            // a message instead.
            var again = await eft.VoidAsync(Void());

            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(9m, voided.AmountBreakdown.TotalAmount);
            Assert.Equal(ResultCode.Error, again.ResultCode);
            Assert.Equal("Original transaction not found", again.EftMessage);
        }

        [Fact]
        public async Task Last_transaction_is_enquired_by_its_reference()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(6.5m));

            var last = await eft.GetLastTransactionAsync();
            var raw = await eft.GetLastRawTransactionDataAsync();

            Assert.Equal(6.5m, last.AmountBreakdown.TotalAmount);
            Assert.Equal(sale.Ids.AuthCode, last.Ids.AuthCode);
            // The raw data is text, and it must contain the sale's auth code.
            Assert.Contains(sale.Ids.AuthCode, raw);
        }

        [Fact]
        public async Task Summary_report_totals_the_batch_and_settlement_closes_it()
        {
            var eft = await StartAsync();
            await ((IPED)eft).PurchaseAsync(Purchase(10m));
            await ((IPED)eft).PurchaseAsync(Purchase(2.5m));

            var x = await ((IReport)eft).XReportAsync();
            var z = await ((IReport)eft).ZReportAsync();
            var after = await ((IReport)eft).XReportAsync();

            // Takes the last receipt line that starts with "Sale". The X and Z reports must both
            // show 12.50 (10 + 2.5); the X report after the Z must not.
            string Sale(ReportResponse r) => r.Receipt.Lines.Select(l => l.Line).Last(l => l.StartsWith("Sale"));
            Assert.Contains("12.50", Sale(x));
            Assert.Contains("12.50", Sale(z));
            Assert.DoesNotContain("12.50", Sale(after));
        }

        [Fact]
        public async Task A_failed_settlement_gives_the_failure_line()
        {
            var eft = await StartAsync();
            // No sale comes before this Z report on the fresh service, and the receipt is expected
            // to carry the failure line instead of totals.
            var z = await ((IReport)eft).ZReportAsync();
            Assert.Contains(z.Receipt.Lines, l => l.Line.Contains("Apex status is failed."));
        }

        [Fact]
        public async Task A_declined_sale_is_reported_declined()
        {
            var eft = (IPED)await StartAsync();
            // 3.51 is an amount the test expects the service to decline, with its message passed
            // through as EftMessage.
            var response = await eft.PurchaseAsync(Purchase(3.51m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Equal("DECLINED", response.EftMessage);
        }

        [Fact]
        public async Task A_void_without_the_original_ids_is_refused()
        {
            var eft = (IPED)await StartAsync();
            // ThrowsAnyAsync also accepts subclasses of EngineException. The request has empty
            // original ids and no total.
            await Assert.ThrowsAnyAsync<EngineException>(() => eft.VoidAsync(new VoidRequest { TransactionId = NextReference(), OriginalIds = new TransactionIdentification(), AmountBreakdown = new AmountBreakdown { CurrencyCode = CurrencyCode.EUR } }));
        }
    }
}
