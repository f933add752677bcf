/*
 * Runs the Redeban plugin over a real serial device. Each test instance starts a RedebanStandIn
 * TCP service on a free loopback port, then a socat process that creates a pseudo-terminal, links
 * it as COMnn in the working folder and relays its bytes to that port. StartAsync builds an
 * EAManagement whose MessagePort is that link name, so the plugin's serial traffic reaches the
 * service. Dispose kills socat, deletes the link and cancels the service; one test tears the link
 * down early to check the error path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Redeban;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 022 (Redeban): the plugin's COM port is one end of a virtual serial pair made by socat
    /// (a pty linked as COMnn in the working folder, where the serial port opens it), the other end
    /// the redeban stand-in on a free loopback port.
    /// </summary>
    public class RedebanTests : IDisposable
    {
        /// <summary>
        /// Cancelled in Dispose to stop the service started in the constructor.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Kept so that Dispose, and the test that removes the port, can kill it.
        /// </summary>
        private readonly Process socat;
        /// <summary>
        /// A bare name such as COM42: the plugin is given this name, while socat is given the full
        /// path in the working folder.
        /// </summary>
        private readonly string portName;

        public RedebanTests()
        {
            int port = StandInPorts.Free();
            _ = new StandIns.RedebanStandIn().RunAsync(port, cts.Token);

            var random = new Random();
            // Tries random names from COM10 to COM99 until one has no file in the working folder,
            // so a link left over from another instance is not reused.
            do portName = "COM" + random.Next(10, 100);
            while (File.Exists(portName));
            string link = Path.Combine(Directory.GetCurrentDirectory(), portName);
            // retry=20,interval=0.1 lets socat retry the TCP connect for about two seconds while
            // the service starts, and raw,echo=0 passes bytes through the pty unchanged.
            socat = Process.Start(new ProcessStartInfo("socat", $"PTY,link={link},raw,echo=0 TCP:127.0.0.1:{port},retry=20,interval=0.1")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            // Waits up to 100 × 50 ms = 5 s for socat to create the link; if it never appears, the
            // constructor returns anyway.
            for (int i = 0; i < 100 && !File.Exists(link); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            // The process may already have been killed by the test that removes the port; the
            // catch lets cleanup go on to delete the link and cancel the service.
            try { socat.Kill(); socat.WaitForExit(2000); } catch (InvalidOperationException) { }
            File.Delete(Path.Combine(Directory.GetCurrentDirectory(), portName));
            cts.Cancel();
        }

        /// <summary>
        /// Each call makes a new, uniquely named EAManagement bound to this instance's port name;
        /// timeoutSeconds is written into TimeoutValue before InitAsync.
        /// </summary>
        private async Task<EAManagement> StartAsync(int timeoutSeconds = 5)
        {
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.MessagePort, portName);
            settings.UpdateValue(SettingType.TimeoutValue, timeoutSeconds);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// The transaction id, cashier and order id are fixed, and the tests read the amounts back
        /// out of AdditionalId.
        /// </summary>
        private static PurchaseRequest Purchase(decimal total, decimal tax = 0) => new PurchaseRequest
        {
            TransactionId = "1",
            StaffId = "CAJERO1",
            MerchantOrderId = "ORD-0001234567",
            AmountBreakdown = new AmountBreakdown { TotalAmount = total, TaxAmount = tax }
        };

        [Fact]
        public async Task Purchase_reads_the_card_then_authorises_the_amount()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();

            var response = await eft.PurchaseAsync(Purchase(25000m, 4000m));

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal("411111****1111", response.CardDetails.CardNumber);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            Assert.Matches("^[0-9]{6}$", response.Ids.EFTTransactionId);
            // 25000 and 4000 are expected as 12-digit zero-padded strings, and the order id
            // ORD-0001234567 appears as 0001234567 without its prefix.
            Assert.Contains("\"TransactionAmount\":\"000000025000\"", response.Ids.AdditionalId);
            Assert.Contains("\"TransactionIVAValue\":\"000000004000\"", response.Ids.AdditionalId);
            Assert.Contains("\"POSInvoiceNumber\":\"0001234567\"", response.Ids.AdditionalId);
        }

        [Fact]
        public async Task Void_with_the_supervisor_password_reverses_the_purchase()
        {
            var eam = await StartAsync();
            var eft = (IPED)eam.GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(12000m));

            // The void refers to the purchase only by its six-digit EFT id; the 12000 amount must
            // come back zero-padded in AdditionalId.
            var voided = await eft.VoidAsync(new VoidRequest
            {
                TransactionId = "2",
                StaffId = "CAJERO1",
                OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId, MerchantOrderId = "ORD-1" },
                AmountBreakdown = new AmountBreakdown { TotalAmount = 12000m }
            });

            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Contains("\"TransactionAmount\":\"000000012000\"", voided.Ids.AdditionalId);
        }

        [Fact]
        public async Task Void_with_a_wrong_password_is_declined()
        {
            var eam = await StartAsync();
            var eft = (IPED)eam.GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(12000m));
            // Changed after the purchase, so only the void uses the wrong password; the refusal
            // comes back as a Declined response with ResultCode.Error, not as an exception.
            eam.GetSettingsService().UpdateValue(SettingType.Password, "9999");

            var voided = await eft.VoidAsync(new VoidRequest
            {
                StaffId = "CAJERO1",
                OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId },
                AmountBreakdown = new AmountBreakdown { TotalAmount = 12000m }
            });

            Assert.Equal(AuthorizationStatus.Declined, voided.AuthorizationStatus);
            Assert.Equal(ResultCode.Error, voided.ResultCode);
            Assert.Equal("Declined", voided.EftMessage);
        }

        [Fact]
        public async Task Last_transaction_and_raw_data_are_empty_as_the_code_answers_them()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var last = await eft.GetLastTransactionAsync();
            var raw = await eft.GetLastRawTransactionDataAsync();
            // Both calls answer without any stored data: an empty EFT id and an empty raw string.
            Assert.True(string.IsNullOrEmpty(last.Ids.EFTTransactionId));
            Assert.Equal("", raw);
        }

        [Fact]
        public async Task Refund_is_not_supported()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // NotSupported is expected even for an empty request, so the refusal does not depend
            // on the request's content.
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.RefundAsync(new RefundRequest()));
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, ex.ErrorCode);
        }

        [Theory]
        [InlineData(1051, AuthorizationStatus.Declined, "Declined")]
        [InlineData(1002, AuthorizationStatus.Declined, "Incorrect PIN")]
        [InlineData(1013, AuthorizationStatus.None, "Cancelled / Card not read Timeout")]
        public async Task Terminal_answers_map_to_status_and_message(int total, AuthorizationStatus expected, string message)
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var response = await eft.PurchaseAsync(Purchase(total));
            Assert.Equal(expected, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal(message, response.EftMessage);
        }

        [Fact]
        public async Task A_staff_id_longer_than_ten_characters_is_refused_before_sending()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var request = Purchase(100m);
            // Eleven characters, one over the ten-character limit in the test's name, must make
            // the plugin throw UnexpectedDataReceived.
            request.StaffId = "ABCDEFGHIJK";
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(request));
            Assert.Equal(EFTException.EFTErrorCode.UnexpectedDataReceived, ex.ErrorCode);
        }

        [Fact]
        public async Task A_port_that_is_gone_fails_the_purchase_with_an_eft_error()
        {
            var eam = await StartAsync();
            // The link is removed after init, so the purchase has to open a port that no longer
            // exists, and the failure must surface as an EFTException with code Unknown; Dispose
            // later runs over the killed process and the missing file.
            socat.Kill();
            socat.WaitForExit(2000);
            File.Delete(Path.Combine(Directory.GetCurrentDirectory(), portName));
            var ex = await Assert.ThrowsAsync<EFTException>(() => ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(100m)));
            Assert.Equal(EFTException.EFTErrorCode.Unknown, ex.ErrorCode);
        }
    }
}
