/*
 * Runs the Transbank plugin through EAManagement, GetEFT() and the Domain interfaces, and checks
 * the answers mapped from the PIN pad. StartAsync sets the message port, baud rate and
 * receipt-number flag before InitAsync. The purchase helper uses fixed POS and staff ids, which
 * some receipt lines echo back. The plugin completes a transaction in the background, so
 * LastWithCopiesAsync polls until both receipt copies are filled in. Other tests cover the tip
 * split, debit cards, reversals, raw data filtering, the end-of-day close and the refusal of bad
 * input.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Transbank.Standard;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 025 (Transbank): each job through EAManagement → GetEFT() → the Domain interfaces,
    /// against the Spdh40 driver replacement (stubs/Interop.SCTCLiente), which answers as the PIN
    /// pad would.
    /// </summary>
    public class TransbankTests
    {
        /// <summary>
        /// receiptNumber goes into UseID and speed into BaudRate; one test passes a speed of 1234
        /// so the port does not open.
        /// </summary>
        private static async Task<EAManagement> StartAsync(bool receiptNumber = false, int speed = 9600)
        {
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.MessagePort, 3);
            settings.UpdateValue(SettingType.BaudRate, speed);
            settings.UpdateValue(SettingType.UseID, receiptNumber);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// The fixed ids "77" and "12" show up on the customer receipt as BOLETA and VENDEDOR when
        /// UseID is on. The tip is part of the total, not added to it.
        /// </summary>
        private static PurchaseRequest Purchase(decimal total, decimal tip = 0, TenderType tender = TenderType.Credit) => new PurchaseRequest
        {
            TransactionId = "77",
            StaffId = "12",
            TenderType = tender,
            AmountBreakdown = new AmountBreakdown { TotalAmount = total, TipAmount = tip }
        };

        /// <summary>
        /// Polls up to 41 times, 25 ms apart (about 1 s), until both receipts have lines. Because
        /// &amp;&amp; binds tighter than ||, the check is "both copies present, or the last try",
        /// so on the last try it returns whatever it has.
        /// </summary>
        private static async Task<TransactionResponse> LastWithCopiesAsync(IPED eft)
        {
            // The plugin finalises the transaction on a background task; the copies come after.
            for (int i = 0; ; i++)
            {
                var last = await eft.GetLastTransactionAsync();
                if (last.CustomerReceipt.Lines.Count > 0 && last.MerchantReceipt.Lines.Count > 0 || i == 40) return last;
                await Task.Delay(25);
            }
        }

        [Fact]
        public async Task Credit_purchase_with_tip_staff_and_receipt_number_is_approved()
        {
            var eft = (IPED)(await StartAsync(receiptNumber: true)).GetEFT();

            // The total of 12.50 includes the tip of 2, so the receipt shows MONTO 10.50 and
            // PROPINA 2.00.
            var response = await eft.PurchaseAsync(Purchase(12.50m, 2m));

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal("APROBADO", response.EftMessage);
            Assert.Equal("450799******1234", response.CardDetails.CardNumber);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            // The reference is expected to be a 1 followed by eight digits.
            Assert.Matches("^1[0-9]{8}$", response.Ids.EFTTransactionId);
            var customer = response.CustomerReceipt.Lines.Select(l => l.Line).ToList();
            Assert.Contains("MONTO: 10.50", customer);
            Assert.Contains("PROPINA: 2.00", customer);
            Assert.Contains("BOLETA: 77", customer);
            Assert.Contains("VENDEDOR: 12", customer);
            Assert.Contains("COPIA COMERCIO", response.MerchantReceipt.Lines.Select(l => l.Line));
        }

        [Fact]
        public async Task Debit_purchase_reads_a_debit_card()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // TenderType.Debit is expected to read a debit card and print a debit sale line.
            var response = await eft.PurchaseAsync(Purchase(5m, tender: TenderType.Debit));
            Assert.Equal("REDCOMPRA", response.CardDetails.CardIssuer);
            Assert.Contains("VENTA DEBITO", response.CustomerReceipt.Lines.Select(l => l.Line));
        }

        [Fact]
        public async Task Refund_and_void_are_reversals_of_a_sale_of_the_day()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var first = await eft.PurchaseAsync(Purchase(20m));
            var second = await eft.PurchaseAsync(Purchase(30m));

            // The refund names the first sale and the void names the second. A void of a sale that
            // was already voided is expected to fail.
            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "78", OriginalIds = first.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 20m } });
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "79", OriginalIds = second.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 30m } });
            var again = await eft.VoidAsync(new VoidRequest { TransactionId = "80", OriginalIds = second.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 30m } });

            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            // The refund carries the same reference as the sale it refunds.
            Assert.Equal(first.Ids.EFTTransactionId, refund.Ids.EFTTransactionId);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
            Assert.Equal(ResultCode.Error, again.ResultCode);
            Assert.Equal("VENTA NO EXISTE", again.EftMessage);
        }

        [Fact]
        public async Task Last_transaction_gives_the_voucher_copies_and_raw_data_the_driver_values()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(9m));

            // The receipt copies come from the background step, so the test waits for them before
            // checking.
            var last = await LastWithCopiesAsync(eft);
            var raw = await eft.GetLastRawTransactionDataAsync();

            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Contains("COPIA CLIENTE", last.CustomerReceipt.Lines.Select(l => l.Line));
            Assert.Contains("COPIA COMERCIO", last.MerchantReceipt.Lines.Select(l => l.Line));
            Assert.Contains("\"NumeroUnico\":\"" + purchase.Ids.EFTTransactionId + "\"", raw);
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
            Assert.Equal(9m, last.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task The_response_id_and_raw_data_hold_no_track_2_pin_block_or_cryptogram()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(8m));
            var raw = await eft.GetLastRawTransactionDataAsync();

            // AdditionalId holds JSON that includes the reference under NumeroUnico.
            Assert.Contains("\"NumeroUnico\":\"" + purchase.Ids.EFTTransactionId + "\"", purchase.Ids.AdditionalId);
            // Both AdditionalId and the raw data are checked for the three field names.
            foreach (var text in new[] { purchase.Ids.AdditionalId, raw })
            {
                Assert.DoesNotContain("Track2", text);
                Assert.DoesNotContain("PinBlock", text);
                Assert.DoesNotContain("Criptograma", text);
            }
        }

        [Fact]
        public async Task Z_report_closes_the_day_and_X_report_is_not_supported()
        {
            var eam = await StartAsync();
            var eft = eam.GetEFT();
            await ((IPED)eft).PurchaseAsync(Purchase(4m));
            // Waiting for the copies lets the background step finish before the day is closed.
            await LastWithCopiesAsync((IPED)eft);

            var report = await ((IReport)eft).ZReportAsync();
            // After the Z report, the next purchase is expected to be declined with "ERROR DIA NO
            // INICIADO".
            var afterClose = await ((IPED)eft).PurchaseAsync(Purchase(4m));
            var ex = await Assert.ThrowsAsync<EFTException>(() => ((IReport)eft).XReportAsync());

            Assert.NotNull(report);
            Assert.Contains("CIERRE DE TERMINAL", report.Receipt.Lines.Select(l => l.Line));
            Assert.Equal(AuthorizationStatus.Declined, afterClose.AuthorizationStatus);
            Assert.Equal("ERROR DIA NO INICIADO", afterClose.EftMessage);
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, ex.ErrorCode);
        }

        /// <summary>
        /// "12345" has five digits and "12a" has a letter; "12", used by the other tests, is
        /// accepted.
        /// </summary>
        [Theory]
        [InlineData("12345")]
        [InlineData("12a")]
        public async Task A_staff_id_that_is_no_short_number_of_four_digits_is_refused(string staffId)
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var request = Purchase(1m);
            request.StaffId = staffId;
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(request));
            Assert.Equal(EFTException.EFTErrorCode.UnableToProcessRequest, ex.ErrorCode);
        }

        [Fact]
        public async Task An_amount_above_the_driver_limit_is_refused()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // The test expects this total to be refused as an argument error that names
            // TotalAmount, instead of being sent to the PIN pad.
            var ex = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.PurchaseAsync(Purchase(21474837m)));
            Assert.Equal(ParamName.TotalAmount, ex.ParamName);
        }

        [Fact]
        public async Task A_tip_as_large_as_the_total_leaves_nothing_to_charge_and_is_declined()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // A tip of 5 out of a total of 5 leaves 0 to charge, and the test expects the purchase
            // to be declined.
            var response = await eft.PurchaseAsync(Purchase(5m, 5m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Error, response.ResultCode);
        }

        [Fact]
        public async Task A_port_that_does_not_open_leaves_the_plugin_undefined()
        {
            // InitAsync does not throw when the port fails to open; the failure shows only as the
            // Undefined connection status.
            var eam = await StartAsync(speed: 1234);
            Assert.Equal(ConnectionStatus.Undefined, await eam.GetConnectionStatusAsync());
        }
    }
}
