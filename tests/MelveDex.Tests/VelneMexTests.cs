/*
 * Tests the VelneMex plugin end to end: each test builds an EAManagement pointed at a
 * VelneMexStandIn server on a free loopback port, calls InitAsync, and then casts the object from
 * GetEFT() to the Domain interface it needs (IPED, IVerification, IGiftCard and others). Results
 * are checked only through Domain types such as AuthorizationStatus, ResultCode and the amount
 * breakdown. The last tests skip the server and call RequestBuilder and ResponseBuilder directly
 * on JSON. StartAsync is still called first in those tests, before the builders are used.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.VelneMex.iPP.Standard;
using MelveDex.Plugin.Velnemex.Switch;
using MelveDex.Plugin.Velnemex.Switch.JsonRequest;
using MelveDex.Plugin.Velnemex.Switch.JsonResponse;
using Newtonsoft.Json.Linq;
using BaseRequest = MelveDex.Domain.EFT.BaseRequest;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 008 (VelneMex iPP) with 028 (the switch): each job through EAManagement → GetEFT() →
    /// the Domain interfaces, against the velnemex stand-in on a free loopback port.
    /// </summary>
#pragma warning disable CS0618 // the plugin still serves the obsolete verification and gift card calls
    public class VelneMexTests : IDisposable
    {
        /// <summary>
        /// Cancelled in Dispose, which stops the server loop started in the constructor.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;

        /// <summary>
        /// xUnit makes a new instance for every test, so every test gets its own server on its own
        /// port, and tests share no terminal state.
        /// </summary>
        public VelneMexTests()
        {
            port = StandInPorts.Free();
            // The server task is discarded and never awaited, so a fault inside it shows up only
            // as a failed or unanswered call in the test.
            _ = new StandIns.VelneMexStandIn().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        /// <summary>
        /// Settings must be written before InitAsync. The GUID suffix gives each EAManagement a
        /// name no other test uses.
        /// </summary>
        private async Task<EAManagement> StartAsync()
        {
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// The id defaults to "42". It must be at most 12 digits, or PurchaseAsync throws, as the
        /// id theory below shows.
        /// </summary>
        private static PurchaseRequest Purchase(decimal total, string id = "42") =>
            new PurchaseRequest { TransactionId = id, AmountBreakdown = new AmountBreakdown { TotalAmount = total } };

        [Fact]
        public async Task Purchase_with_cashback_tip_and_surcharge_is_approved_with_the_amounts_sent()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var progress = new List<string>();
            // Collects every progress text the plugin raises during the call, so the terminal
            // prompt can be checked after the purchase ends.
            eft.ProgressUpdate += progress.Add;
            var request = Purchase(30.00m);
            // With a total of 30.00 and cashback of 10, the reply carries 20 as the total, as the
            // assert below shows.
            request.AmountBreakdown.CashbackAmount = 10m;
            request.AmountBreakdown.TipAmount = 2m;
            request.AmountBreakdown.SurchargeAmount = 0.5m;

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            // The id "42" comes back left-padded with zeros to 12 digits.
            Assert.Equal("000000000042", response.Ids.TransactionId);
            Assert.Equal(20m, response.AmountBreakdown.TotalAmount); // amount_authorized is the total less cashback
            Assert.Equal(10m, response.AmountBreakdown.CashbackAmount);
            Assert.Equal(2m, response.AmountBreakdown.TipAmount);
            Assert.Equal(0.5m, response.AmountBreakdown.SurchargeAmount);
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            Assert.Contains("Present card", progress);
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line == "MERCHANT COPY");
            Assert.DoesNotContain(response.CustomerReceipt.Lines, l => l.Line == "MERCHANT COPY");
        }

        [Fact]
        public async Task Refund_is_approved()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var response = await eft.RefundAsync(new RefundRequest { TransactionId = "7", AmountBreakdown = new AmountBreakdown { TotalAmount = 12.34m } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Void_reverses_the_last_purchase_and_a_second_void_is_declined()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            await eft.PurchaseAsync(Purchase(15.00m));

            // Only one purchase exists here. The test expects the first void to reverse that 15.00
            // purchase and the second void to find nothing left and be declined.
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "43" });
            var again = await eft.VoidAsync(new VoidRequest { TransactionId = "44" });

            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(15m, voided.AmountBreakdown.TotalAmount);
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
        }

        [Fact]
        public async Task Last_transaction_and_raw_data_give_the_last_reply()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(9.99m));

            var last = await eft.GetLastTransactionAsync();
            var raw = await eft.GetLastRawTransactionDataAsync();

            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(9.99m, last.AmountBreakdown.TotalAmount);
            // The raw data is the terminal's JSON reply, and its retrieval_reference_number is
            // what the plugin reports as EFTTransactionId.
            Assert.Equal(purchase.Ids.EFTTransactionId, (string)JObject.Parse(raw)["data"]["retrieval_reference_number"]);
        }

        [Fact]
        public async Task Token_subscription_is_a_recurring_purchase_reported_as_subscription()
        {
            var eft = (ITokenSubscription)(await StartAsync()).GetEFT();
            // Uses the Domain BaseRequest; the using alias keeps this name from clashing with the
            // switch's request types.
            var response = await eft.GetTokenForSubscriptionAsync(new BaseRequest { TransactionId = "5", AmountBreakdown = new AmountBreakdown { TotalAmount = 1m } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Subscription, response.TransactionType);
        }

        [Fact]
        public async Task Voice_authorisation_asks_for_a_code_and_the_code_given_authorises()
        {
            var eft = (await StartAsync()).GetEFT();
            // The server answers this amount with a voice referral instead of a result, and the
            // referral text carries the phone number.
            var asked = await ((IPED)eft).PurchaseAsync(Purchase(10.88m));
            Assert.Equal(ResultCode.VoiceAuthenticationNeeded, asked.ResultCode);
            Assert.Contains("Phone number: 08001088", asked.EftMessage);

            // No ids are passed here, so the test relies on the plugin keeping the pending
            // transaction between the two calls.
            var done = await ((IVoiceAuthentication)eft).ConfirmVoiceAuthenticationAsync("654321");

            Assert.Equal(AuthorizationStatus.Approved, done.AuthorizationStatus);
            Assert.Equal("000000000042", done.Ids.TransactionId);
        }

        [Theory]
        [InlineData(true, AuthorizationStatus.Approved)]
        [InlineData(false, AuthorizationStatus.UserRejected)]
        public async Task Signature_check_answer_decides_the_purchase(bool accepted, AuthorizationStatus expected)
        {
            var eft = (await StartAsync()).GetEFT();
            var asked = await ((IPED)eft).PurchaseAsync(Purchase(10.77m));
            Assert.Equal(ResultCode.SignatureVerificationNeeded, asked.ResultCode);
            Assert.Equal(AuthorizationStatus.WaitingForInput, asked.AuthorizationStatus);

            // The Value of the signature check decides the outcome: true approves the purchase,
            // and false ends it as UserRejected instead of Declined.
            var done = await ((IVerification)eft).VerifyAsync(
                new List<Verification> { new Verification { VerificationType = VerificationType.Signature, Value = accepted } },
                asked.Ids);

            Assert.Equal(expected, done.AuthorizationStatus);
        }

        [Fact]
        public async Task Verification_without_a_pending_transaction_is_refused()
        {
            var eft = (ISignatureVerification)(await StartAsync()).GetEFT();
            // No purchase is waiting for a signature, so the call is refused with InvalidOperation
            // and is not sent to the terminal.
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.VerifySignatureAsync(true));
            Assert.Equal(EFTException.EFTErrorCode.InvalidOperation, ex.ErrorCode);
        }

        [Fact]
        public async Task Gift_card_activate_add_value_balance_and_deactivate()
        {
            var service = ((IGiftCard)(await StartAsync()).GetEFT()).GetGiftCardService();
            var amount = new GiftCardRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = 20m } };

            var activated = await service.ActivateAsync(amount);
            // One service is used for all four steps, so the balance after the deposit is 20 + 5 =
            // 25, and deactivation leaves 0.
            var added = await service.AddValueAsync(5m);
            var balance = await service.BalanceInquiryAsync(new GiftCardRequest());
            var deactivated = await service.DeactivateAsync(new GiftCardRequest());

            Assert.Equal(GiftCardTransactionType.Activate, activated.TransactionType);
            Assert.Equal(20m, activated.AvailableAmount);
            Assert.Equal(GiftCardTransactionType.Deposit, added.TransactionType);
            Assert.Equal(25m, balance.AvailableAmount);
            Assert.Equal(GiftCardTransactionType.Inquiry, balance.TransactionType);
            Assert.Equal(GiftCardResultCode.Approved, balance.ProcessResult);
            Assert.Equal(GiftCardTransactionType.Deactivate, deactivated.TransactionType);
            Assert.Equal(0m, deactivated.AvailableAmount);
        }

        [Fact]
        public async Task Properties_update_and_connection_status_come_from_the_terminal()
        {
            var eam = await StartAsync();

            // Properties, UpdateAsync and the connection status are read from the EAManagement
            // itself, not from the object returned by GetEFT.
            var properties = await ((IProperties)eam).GetPropertiesAsync();
            await ((IExternalConfiguration)eam).UpdateAsync();
            var status = await eam.GetConnectionStatusAsync();

            Assert.Equal("EUR", properties[EAMProperties.Currency]);
            Assert.Equal("T0001", properties[EAMProperties.TerminalId]);
            Assert.Equal(ConnectionStatus.Active, status);
        }

        [Fact]
        public async Task A_decline_is_reported_with_the_terminal_status_and_text()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // A decline still gives ResultCode.Success, because the exchange itself worked. The
            // terminal status number and text become the message "(5) DECLINED".
            var response = await eft.PurchaseAsync(Purchase(1.51m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal("(5) DECLINED", response.EftMessage);
        }

        [Fact]
        public async Task A_terminal_that_cannot_be_reached_fails_the_purchase()
        {
            var eam = await StartAsync();
            // The port is changed after InitAsync, so the failure shows that the purchase reads
            // MainPort when it runs. The unreachable port surfaces as EAException, not as a
            // Declined response.
            eam.GetSettingsService().UpdateValue(SettingType.MainPort, 1);
            await Assert.ThrowsAsync<EAException>(() => ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(1m)));
        }

        [Theory]
        [InlineData("1234567890123")]
        [InlineData("12a")]
        public async Task A_transaction_id_that_is_no_12_digit_number_is_refused(string id)
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // Both a 13-digit id and one with a letter fail validation before anything is sent,
            // and the exception names the TransactionId parameter.
            var ex = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.PurchaseAsync(Purchase(1m, id)));
            Assert.Equal(ParamName.TransactionId, ex.ParamName);
        }

        [Fact]
        public async Task Cashback_splits_the_amount_into_authorized_and_other_in_minor_units()
        {
            await StartAsync(); // points the builders at a settings service
            // Worked case: 30.005 less 10 cashback is 20.005. The assert expects 2000 minor units
            // authorized, so the half cent is not kept, and the cashback becomes amount_other =
            // 1000.
            var request = Purchase(30.005m);
            request.AmountBreakdown.CashbackAmount = 10m;
            var json = JObject.Parse(RequestBuilder.CreateTransactionRequest(request, DataValues.Cashback, "", new PluginLogger()));
            Assert.Equal(2000, (int)json["data"]["amount_authorized"]);
            Assert.Equal(1000, (int)json["data"]["amount_other"]);
            // Fields with no value, such as merchant_id and tip_amount here, are left out of the
            // JSON, not sent as null.
            Assert.Null(json["data"]["merchant_id"]);
            Assert.Null(json["data"]["tip_amount"]);
        }

        [Theory]
        [InlineData("ok", "0", AuthorizationStatus.Approved, ResultCode.Success)]
        [InlineData("not_ok", "3", AuthorizationStatus.UserRejected, ResultCode.Success)]
        [InlineData("not_ok", "8", AuthorizationStatus.Cancelled, ResultCode.Success)]
        [InlineData("not_ok", "9", AuthorizationStatus.None, ResultCode.Error)]
        [InlineData("event", "0", AuthorizationStatus.None, ResultCode.Success)]
        public async Task The_reply_status_maps_to_the_authorization(string messageType, string status, AuthorizationStatus expected, ResultCode result)
        {
            await StartAsync();
            // A minimal reply with the given message_type and transaction_status. The cases show
            // that "event" messages never settle the authorization, and status 9 gives
            // ResultCode.Error.
            string raw = "{\"message_type\":\"" + messageType + "\",\"data\":{\"transaction_status\":\"" + status + "\",\"event_text\":\"Wait\"},\"receipt\":{}}";
            var response = ResponseBuilder.ProcessPaymentResponse(raw, "1", new PluginLogger());
            Assert.Equal(expected, response.AuthorizationStatus);
            Assert.Equal(result, response.ResultCode);
        }

        [Fact]
        public async Task A_reply_that_is_no_json_is_refused()
        {
            await StartAsync();
            // Text that is not JSON raises UnableToProcessResponse, not a parser exception.
            var ex = Assert.Throws<EFTException>(() => ResponseBuilder.ProcessPaymentResponse("<html>", "1", new PluginLogger()));
            Assert.Equal(EFTException.EFTErrorCode.UnableToProcessResponse, ex.ErrorCode);
        }
    }
#pragma warning restore CS0618
}
