/*
 * Runs each payment job through the Telsarel plugin's EAManagement against a TelsarelStandIn
 * server and checks the Domain responses and exceptions that come back. Each test class instance
 * starts its own server on a free loopback port, and each test builds a fresh EAManagement through
 * StartAsync, so plugin settings are never shared. The invoice counter is static, so every test in
 * the run shares it. The server runs until Dispose cancels the token; the unreachable-service test
 * cancels it early to force a connection failure.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Telsarel.Standard;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 024 (Telsarel): each job through EAManagement → GetEFT() → the Domain interfaces,
    /// against the telsarel stand-in (its REST API over http) on a free loopback port.
    /// </summary>
    public class TelsarelTests : IDisposable
    {
        /// <summary>
        /// Stops the server task started in the constructor; cancelled in Dispose, or earlier by
        /// the unreachable-service test.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;
        /// <summary>
        /// Static and shared by every test, so invoice numbers never repeat within a run: the first
        /// NextInvoice call gives "1001", the next "1002". They stay numeric because the plugin
        /// refuses a non-numeric transaction id before sending.
        /// </summary>
        private static int invoice = 1000;

        public TelsarelTests()
        {
            // The port is picked once per instance, so the server and every EAManagement built by
            // StartAsync in this test use the same one.
            port = StandInPorts.Free();
            // Started without awaiting and discarded, so a fault inside the server task is not
            // observed here; requests reach it only once it is listening.
            _ = new StandIns.TelsarelStandIn().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        private async Task<IEFT> StartAsync()
        {
            // A GUID-based name makes every EAManagement distinct, so one test's settings do not
            // carry into another.
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            // All four settings are written before InitAsync, so the plugin is initialised with
            // the loopback address and this test's port.
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            // Encryption is off because the server answers plain http.
            settings.UpdateValue(SettingType.UseEncryption, false);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            await eam.InitAsync();
            return eam.GetEFT();
        }

        /// <summary>
        /// Interlocked keeps the shared counter correct when test classes run side by side.
        /// </summary>
        private static string NextInvoice() => Interlocked.Increment(ref invoice).ToString();

        /// <summary>
        /// Defaults build a plain credit-card purchase: with no token the server treats it as a
        /// card read, and each call takes a new invoice.
        /// </summary>
        private static PurchaseRequest Purchase(decimal total, TenderType tender = TenderType.Credit, string token = null) => new PurchaseRequest
        {
            TransactionId = NextInvoice(),
            TenderType = tender,
            Token = token,
            AmountBreakdown = new AmountBreakdown { TotalAmount = total }
        };

        [Fact]
        public async Task Card_purchase_is_approved_with_its_amount_receipts_and_token()
        {
            // The EFT object implements several Domain interfaces; each test casts to the one
            // whose call it exercises.
            var eft = (IPED)await StartAsync();
            var request = Purchase(42.10m);
            // The tip is set after the helper builds the request and is expected back unchanged in
            // the response.
            request.AmountBreakdown.TipAmount = 2m;

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(42.10m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(2m, response.AmountBreakdown.TipAmount);
            Assert.Equal("Visa", response.CardDetails.CardIssuer);
            // The server builds the token from the invoice, e.g. invoice "1001" gives "TKN1001",
            // and echoes the invoice as the EFT transaction id.
            Assert.Equal("TKN" + request.TransactionId, response.Token);
            Assert.Equal(request.TransactionId, response.Ids.EFTTransactionId);
            Assert.Equal("MERCHANT COPY", response.MerchantReceipt.Lines[0].Line);
            Assert.Equal("CUSTOMER COPY", response.CustomerReceipt.Lines[0].Line);
        }

        [Fact]
        public async Task Token_purchase_uses_the_stored_card()
        {
            var eft = (IPED)await StartAsync();
            // With a token the stored card is used: the same token comes back and the method is
            // card-not-present.
            var response = await eft.PurchaseAsync(Purchase(5m, token: "TKN-ABC"));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal("TKN-ABC", response.Token);
            Assert.Equal(EFTVerificationMethod.CNP, response.VerificationMethod);
        }

        [Fact]
        public async Task Gift_card_purchase_is_sent_as_gift_card()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(3m, TenderType.GiftCard));
            Assert.Equal("Gift Card", response.CardDetails.CardIssuer);
        }

        [Theory]
        [InlineData("food", "EBTFOOD")]
        [InlineData("Cash", "EBTCASH")]
        public async Task EBT_purchase_waits_for_the_type_then_sends_it(string type, string receiptTitle)
        {
            // Kept as IEFT because the same object is cast to IPED for the purchase and to
            // IVerification for the answer.
            var eft = await StartAsync();
            var request = Purchase(10m, TenderType.EBT);

            // The first call does not finish the sale: it returns WaitingForInput with one EBT
            // verification asking which EBT type to use.
            var asked = await ((IPED)eft).PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.WaitingForInput, asked.AuthorizationStatus);
            Assert.Equal(VerificationType.EBT, asked.VerificationInfo[0].VerificationType);

            // The answer is matched to the pending sale by its TransactionId; "food" in lower case
            // still maps to EBTFOOD, so the type is read without regard to case.
            var done = await ((IVerification)eft).VerifyAsync(
                new List<Verification> { new Verification { DataType = DataType.String, Value = type, VerificationType = VerificationType.EBT } },
                new TransactionIdentification { TransactionId = request.TransactionId });

            Assert.Equal(AuthorizationStatus.Approved, done.AuthorizationStatus);
            Assert.Equal(TenderType.EBT, done.TenderType);
            // The second receipt line carries the EBT type title.
            Assert.Equal(receiptTitle, done.CustomerReceipt.Lines[1].Line);
        }

        [Theory]
        [InlineData("BEER", "is not a valid option")]
        [InlineData(null, "Could not complete the verification")]
        public async Task EBT_verification_with_a_bad_answer_is_refused(string type, string message)
        {
            var eft = await StartAsync();
            var request = Purchase(10m, TenderType.EBT);
            await ((IPED)eft).PurchaseAsync(request);
            var verification = new Verification { DataType = DataType.String, Value = type, VerificationType = VerificationType.EBT };
            var ex = await Assert.ThrowsAsync<EFTException>(() => ((IVerification)eft).VerifyAsync(
                new List<Verification> { verification }, new TransactionIdentification { TransactionId = request.TransactionId }));
            Assert.Contains(message, ex.Message);
        }

        [Fact]
        public async Task Refund_is_approved()
        {
            var eft = (IPED)await StartAsync();
            // A refund needs no original ids; only a new invoice and the amount are sent.
            var response = await eft.RefundAsync(new RefundRequest { TransactionId = NextInvoice(), AmountBreakdown = new AmountBreakdown { TotalAmount = 7.5m } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
            Assert.Equal(7.5m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Void_of_a_purchase_and_of_an_unknown_invoice()
        {
            var eft = (IPED)await StartAsync();
            var purchase = await eft.PurchaseAsync(Purchase(8m));

            // The void takes its own new invoice and points at the purchase through OriginalIds.
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = NextInvoice(), OriginalIds = purchase.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 8m } });
            // "999999" matches no invoice the server has seen, so the void fails with
            // TransactionNotFound instead of a declined response.
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(new VoidRequest { TransactionId = NextInvoice(), OriginalIds = new TransactionIdentification { EFTTransactionId = "999999" }, AmountBreakdown = new AmountBreakdown { TotalAmount = 1m } }));

            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(EFTException.EFTErrorCode.TransactionNotFound, ex.ErrorCode);
        }

        [Fact]
        public async Task Pre_auth_update_capture_and_cancel()
        {
            var eft = await StartAsync();
            var preAuth = (IPreAuth)eft;
            // Order matters: the update and the capture both refer to auth.Ids, and the capture
            // reports the same EFT transaction id as the original pre-auth.
            var auth = await preAuth.PreAuthAsync(Purchase(50m));

            var update = Purchase(60m);
            update.OriginalIds = auth.Ids;
            var updated = await preAuth.UpdatePreAuthAsync(update);
            // Captured for 55 with a tip of 5; the response total is 55.
            var captured = await preAuth.FinalizePreAuthAsync(new FinalizePreAuthRequest { TransactionId = NextInvoice(), OriginalIds = auth.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 55m, TipAmount = 5m } });
            // A separate pre-auth is used for the cancel so the captured one is left as it is.
            var second = await preAuth.PreAuthAsync(Purchase(20m));
            var cancelled = await preAuth.CancelPreAuthAsync(new VoidRequest { TransactionId = NextInvoice(), OriginalIds = second.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 20m } });

            Assert.Equal(AuthorizationStatus.Approved, auth.AuthorizationStatus);
            Assert.Equal(TransactionType.PreAuth, auth.TransactionType);
            Assert.Equal(60m, updated.AmountBreakdown.TotalAmount);
            Assert.Equal(TransactionType.FinalizePreAuth, captured.TransactionType);
            Assert.Equal(55m, captured.AmountBreakdown.TotalAmount);
            Assert.Equal(auth.Ids.EFTTransactionId, captured.Ids.EFTTransactionId);
            Assert.Equal(AuthorizationStatus.Approved, cancelled.AuthorizationStatus);
        }

        [Fact]
        public async Task Last_transaction_and_raw_data_look_up_the_last_invoice()
        {
            var eft = (IPED)await StartAsync();
            var purchase = await eft.PurchaseAsync(Purchase(12.34m));

            // Both look-ups run right after the purchase, so the "last" transaction is that
            // purchase.
            var last = await eft.GetLastTransactionAsync();
            var raw = await eft.GetLastRawTransactionDataAsync();
            var byId = await ((IGetTransaction)eft).GetTransactionAsync(new TransactionIdentification { TransactionId = purchase.Ids.TransactionId });

            Assert.Equal(12.34m, last.AmountBreakdown.TotalAmount);
            // The raw data is the server's JSON, with the invoice under
            // result[0].transaction.invoice.
            Assert.Equal(purchase.Ids.TransactionId, (string)JObject.Parse(raw)["result"][0]["transaction"]["invoice"]);
            Assert.Equal(12.34m, byId.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Gift_card_activate_add_value_balance_and_deactivate()
        {
            // The calls run in order against one card balance: activate 25, add 5 gives 30,
            // balance reads 30, then after deactivation the balance inquiry is declined.
            var service = ((IGiftCard)await StartAsync()).GetGiftCardService();
            GiftCardRequest Request(decimal amount) => new GiftCardRequest { TransactionId = NextInvoice(), AmountBreakdown = new AmountBreakdown { TotalAmount = amount } };

            var activated = await service.ActivateAsync(Request(25m));
            var added = await service.AddValueAsync(Request(5m));
            var balance = await service.BalanceInquiryAsync(Request(0m));
            var deactivated = await service.DeactivateAsync(Request(0m));
            var again = await service.BalanceInquiryAsync(Request(0m));

            Assert.Equal(GiftCardResultCode.Approved, activated.ProcessResult);
            Assert.Equal(25m, activated.AvailableAmount);
            Assert.Equal(30m, added.AvailableAmount);
            Assert.Equal(30m, balance.AvailableAmount);
            Assert.Equal(GiftCardTransactionType.Deactivate, deactivated.TransactionType);
            Assert.Equal("Deactivated", deactivated.GiftCardMessage);
            Assert.Equal(GiftCardResultCode.Declined, again.ProcessResult);
        }

        [Fact]
        public async Task A_declined_purchase_is_reported_declined()
        {
            var eft = (IPED)await StartAsync();
            // The server declines this amount; the plugin reports it as a Declined response, not
            // an exception.
            var response = await eft.PurchaseAsync(Purchase(9.51m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task A_customer_cancel_error_gives_a_cancelled_response()
        {
            var eft = (IPED)await StartAsync();
            // The server answers this amount with a customer-cancel error, which the plugin turns
            // into a Cancelled response with ResultCode.Error and the message shown.
            var response = await eft.PurchaseAsync(Purchase(9.55m));
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal("Transaction cancelled by the customer", response.EftMessage);
        }

        [Fact]
        public async Task A_gateway_amount_error_is_an_argument_error()
        {
            var eft = (IPED)await StartAsync();
            // The server rejects this amount, and the plugin raises an argument error that names
            // TotalAmount.
            var ex = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.PurchaseAsync(Purchase(1000000m)));
            Assert.Equal(ParamName.TotalAmount, ex.ParamName);
        }

        [Fact]
        public async Task A_transaction_id_that_is_not_a_number_is_refused_before_sending()
        {
            var eft = (IPED)await StartAsync();
            var request = Purchase(1m);
            // A non-numeric invoice is refused by the plugin itself with an argument error naming
            // TransactionId.
            request.TransactionId = "INV-1";
            var ex = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.PurchaseAsync(request));
            Assert.Equal(ParamName.TransactionId, ex.ParamName);
        }

        [Fact]
        public async Task A_service_that_cannot_be_reached_is_a_connection_error()
        {
            // The server is stopped first and given 50 ms to close its listener before the plugin
            // starts, so the purchase fails to connect and raises EAException.
            cts.Cancel();
            await Task.Delay(50);
            var eft = (IPED)await StartAsync();
            await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(Purchase(1m)));
        }
    }
}
