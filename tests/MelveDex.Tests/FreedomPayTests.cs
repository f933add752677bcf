/*
 * Runs xUnit tests that drive the payment plugin against a local FreedomPayStandIn server that
 * speaks XML over HTTP. The plugin is built through EAManagement's settings service and InitAsync.
 * xUnit makes a new class instance for each test, so InitializeAsync starts a fresh server on a
 * free port and DisposeAsync cancels it through the shared token source. NewEftAsync writes the
 * connection and merchant settings, then returns the IEFT, which each test casts to IPED,
 * IPreAuth, IVerification, IStoredCredential or IGiftCard for the call it needs. The request
 * amount alone decides the outcome each test expects, e.g. 12.51 is declined and 600 waits for a
 * signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.FreedomPay;
using MelveDex.Plugin.FreedomPay.COM;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 065: the FreedomPay plugin as the factory makes it (FreedomPay and Elavon), against the
    /// payment-client stand-in (XML over HTTP).
    /// </summary>
    public class FreedomPayTests : IAsyncLifetime
    {
        /// <summary>
        /// Cancelled by DisposeAsync, or early by ClientDown_IsAnError, to stop this test's server;
        /// a second Cancel on an already cancelled source has no further effect.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Picked per test by StandInPorts.Free and written into MainPort by NewEftAsync, so each
        /// test talks only to its own server.
        /// </summary>
        private int _port;

        /// <summary>
        /// xUnit runs this before each test. The server task is discarded rather than awaited
        /// because it runs until the token is cancelled. The 50 ms delay gives it time to start
        /// listening before the first request.
        /// </summary>
        public Task InitializeAsync()
        {
            _port = StandInPorts.Free();
            _ = new FreedomPayStandIn().RunAsync(_port, _cts.Token);
            return Task.Delay(50);
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Settings must be written before InitAsync, which reads them. A new random string per
        /// call gives each test its own EAManagement. partial fills AllowPartial, which only the
        /// 1500 case turns on.
        /// </summary>
        private async Task<IEFT> NewEftAsync(bool partial = false)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, _port);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            settings.UpdateValue(SettingType.TerminalID, "T100");
            settings.UpdateValue(SettingType.MerchantID, "S200");
            settings.UpdateValue(SettingType.AllowPartial, partial);
            await eam.InitAsync();
            return eam.GetEFT();
        }

        /// <summary>
        /// TransactionId is the first 10 hex characters of a new Guid, so ids differ across calls.
        /// TenderType stays Unknown unless a test names one, as the gift card spend does.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, TenderType tender = TenderType.Unknown) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10),
            TenderType = tender,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.USD }
        };

        /// <summary>
        /// Same shape as Purchase, but built as a GiftCardRequest with GiftCard tender for the gift
        /// card service calls.
        /// </summary>
        private static GiftCardRequest Gift(decimal amount) => new GiftCardRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10),
            TenderType = TenderType.GiftCard,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.USD }
        };

        /// <summary>
        /// Amounts arrive as double because attribute arguments cannot be decimal, and are cast
        /// back. 40 is approved in full. 12.51 is declined with ResultCode.Error and a total of 0.
        /// 1500 with AllowPartial is Pending yet Success, with 1000 as the approved total. Each
        /// case also checks that the request id is echoed, that the EFT id starts with FP, and that
        /// the customer receipt has an AMOUNT USD line.
        /// </summary>
        [Theory]
        [InlineData(40, false, AuthorizationStatus.Approved, ResultCode.Success, 40)]
        [InlineData(12.51, false, AuthorizationStatus.Declined, ResultCode.Error, 0)]
        [InlineData(1500, true, AuthorizationStatus.Pending, ResultCode.Success, 1000)]
        public async Task Purchase_MapsTheDecision(double amount, bool partial, AuthorizationStatus status, ResultCode result, double approved)
        {
            var eft = (IPED)await NewEftAsync(partial);
            var request = Purchase((decimal)amount);

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(result, response.ResultCode);
            Assert.Equal((decimal)approved, response.AmountBreakdown.TotalAmount);
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            Assert.StartsWith("FP", response.Ids.EFTTransactionId);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.Contains("AMOUNT USD"));
        }

        [Fact]
        public async Task Purchase_KeepsTheCashbackTakenOnTheTerminal()
        {
            var eft = (IPED)await NewEftAsync();

            var response = await eft.PurchaseAsync(Purchase(30.75m));

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            // The request sets no cashback, so the 7.69 can only come from the response to a 30.75
            // purchase.
            Assert.Equal(7.69m, response.AmountBreakdown.CashbackAmount);
        }

        /// <summary>
        /// Needs no server and no InitAsync; it checks only the XML that the line item service
        /// builds in memory.
        /// </summary>
        [Fact]
        public async Task LineItems_CarryTheTaxMoneyAmount()
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var items = (LineItemService)eam.GetLineItemsService();

            await items.AddLineItems(new AddLineItemRequest { LineItems = new List<LineItem>
            {
                new LineItem { ID = "1", SKU = "SKU-1", Description = "Coffee", UnitPrice = 3.50m, Quantity = 2, ExtendedPrice = 7.00m, TaxIndex = 2, TaxAmount = 0.70m }
            } });

            // The element is looked up in the service's XML namespace, so a bare taxAmount name
            // would not match. Single fails if the one item produced zero or several such
            // elements. 0.70m must be written with two decimals.
            Assert.Equal("0.70", items.LineItems.Descendants((XNamespace)"http://freeway.freedompay.com/" + "taxAmount").Single().Value);
        }

        [Fact]
        public async Task LastTransaction_IsTheStoredResponse()
        {
            var eft = (IPED)await NewEftAsync();
            var purchase = await eft.PurchaseAsync(Purchase(21m));

            // No request is sent between the purchase and this call, so the result must match that
            // sale's EFT id and its 21 total.
            var last = await eft.GetLastTransactionAsync();

            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(21m, last.AmountBreakdown.TotalAmount);
        }

        [Theory]
        [InlineData(true, AuthorizationStatus.Approved)]
        [InlineData(false, AuthorizationStatus.Declined)]
        public async Task Signature_ApprovesOrVoidsTheSale(bool accepted, AuthorizationStatus status)
        {
            var eft = await NewEftAsync();
            var pending = await ((IPED)eft).PurchaseAsync(Purchase(600m));

            var final = await ((IVerification)eft).VerifyAsync(new List<Verification> { new Verification { VerificationType = VerificationType.Signature, Value = accepted } }, pending.Ids);
            var voidAgain = await ((IPED)eft).VoidAsync(new VoidRequest { TransactionId = "V9", OriginalIds = pending.Ids, AmountBreakdown = pending.AmountBreakdown });

            Assert.Equal(AuthorizationStatus.WaitingForInput, pending.AuthorizationStatus);
            Assert.Equal(status, final.AuthorizationStatus);
            Assert.Equal(accepted ? AuthorizationStatus.Approved : AuthorizationStatus.Declined, voidAgain.AuthorizationStatus);
        }

        [Fact]
        public async Task VoiceAuthorisation_SendsTheCodeForTheStoredSale()
        {
            // 30.11 comes back WaitingForInput and lists a VoiceAuthentication verification.
            // Sending the code 778899 with the pending ids approves the full 30.11.
            var eft = await NewEftAsync();
            var pending = await ((IPED)eft).PurchaseAsync(Purchase(30.11m));

            var final = await ((IVerification)eft).VerifyAsync(new List<Verification> { new Verification { VerificationType = VerificationType.VoiceAuthentication, Value = "778899" } }, pending.Ids);

            Assert.Equal(AuthorizationStatus.WaitingForInput, pending.AuthorizationStatus);
            Assert.Contains(pending.VerificationInfo, v => v.VerificationType == VerificationType.VoiceAuthentication);
            Assert.Equal(AuthorizationStatus.Approved, final.AuthorizationStatus);
            Assert.Equal(30.11m, final.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task RefundAndVoid_FollowTheOriginal()
        {
            var eft = (IPED)await NewEftAsync();
            var sale = await eft.PurchaseAsync(Purchase(50m));
            // Local factory: each refund points at the 50 sale and takes its id from its amount,
            // e.g. R20.
            RefundRequest Refund(decimal amount) => new RefundRequest
            {
                TransactionId = "R" + amount,
                OriginalIds = sale.Ids,
                AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.USD }
            };

            var refund = await eft.RefundAsync(Refund(20m));
            // 20 of the 50 has already been refunded, so another 40 would go past the sale total
            // and is expected to be declined.
            var tooMuch = await eft.RefundAsync(Refund(40m));
            // The sale can still be voided after a partial refund.
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "V1", OriginalIds = sale.Ids, AmountBreakdown = sale.AmountBreakdown });

            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(AuthorizationStatus.Declined, tooMuch.AuthorizationStatus);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
        }

        [Fact]
        public async Task PreAuth_IsUpdatedCapturedOrCancelled()
        {
            // One pre-auth of 100 is updated to 120 by a purchase request that carries the
            // original ids, then captured at 110 under those same ids. A second, separate pre-auth
            // of 60 is cancelled with a VoidRequest.
            var eft = (IPreAuth)await NewEftAsync();
            var auth = await eft.PreAuthAsync(Purchase(100m));
            var update = Purchase(120m);
            update.OriginalIds = auth.Ids;

            var updated = await eft.UpdatePreAuthAsync(update);
            var captured = await eft.FinalizePreAuthAsync(new FinalizePreAuthRequest
            {
                TransactionId = "C1",
                OriginalIds = auth.Ids,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 110m, CurrencyCode = CurrencyCode.USD }
            });
            var second = await eft.PreAuthAsync(Purchase(60m));
            var cancelled = await eft.CancelPreAuthAsync(new VoidRequest { TransactionId = "X1", OriginalIds = second.Ids, AmountBreakdown = second.AmountBreakdown });

            Assert.Equal(TransactionType.PreAuth, auth.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, auth.AuthorizationStatus);
            Assert.Equal(120m, updated.AmountBreakdown.TotalAmount);
            Assert.Equal(AuthorizationStatus.Approved, captured.AuthorizationStatus);
            Assert.Equal(TransactionType.FinalizePreAuth, captured.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, cancelled.AuthorizationStatus);
        }

        [Fact]
        public async Task Token_IsCreatedAndRefundsByToken()
        {
            var eft = await NewEftAsync();
            // The token is created with a currency but no amount. Its value is copied into a
            // refund that has no OriginalIds, so the refund can only be tied to the card by the
            // token.
            var token = await ((IStoredCredential)eft).CreateTokenAsync(new TokenRequest
            {
                TransactionId = "T1",
                AmountBreakdown = new AmountBreakdown { CurrencyCode = CurrencyCode.USD }
            });
            var refund = new RefundRequest
            {
                TransactionId = "R1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.USD }
            };
            // Assigns Value directly, so TokenData must already exist once a RefundRequest is
            // constructed.
            refund.TokenData.Value = token.TokenData.Value;

            var refunded = await ((IPED)eft).RefundAsync(refund);

            Assert.StartsWith("TOK", token.TokenData.Value);
            Assert.Equal(AuthorizationStatus.Approved, refunded.AuthorizationStatus);
            // The response tender is Token even though the request set no TenderType.
            Assert.Equal(TenderType.Token, refunded.TenderType);
        }

        [Fact]
        public async Task GiftCard_HoldsItsBalance()
        {
            // Balances carry across calls within this test's server: 50 activated plus 25 added
            // gives 75, and a 30 gift card purchase leaves 45. After deactivation, a balance
            // inquiry is declined. Each test has its own server, so the card starts fresh.
            var eft = await NewEftAsync();
            var gift = ((IGiftCard)eft).GetGiftCardService();

            var activated = await gift.ActivateAsync(Gift(50m));
            var reloaded = await gift.AddValueAsync(Gift(25m));
            var spent = await ((IPED)eft).PurchaseAsync(Purchase(30m, TenderType.GiftCard));
            var balance = await gift.BalanceInquiryAsync(Gift(0.01m));
            var closed = await gift.DeactivateAsync(Gift(0.01m));
            var again = await gift.BalanceInquiryAsync(Gift(0.01m));

            Assert.Equal(GiftCardResultCode.Approved, activated.ProcessResult);
            Assert.Equal(75m, reloaded.AvailableAmount);
            Assert.Equal(AuthorizationStatus.Approved, spent.AuthorizationStatus);
            Assert.Equal(45m, balance.AvailableAmount);
            Assert.Equal(GiftCardResultCode.Approved, closed.ProcessResult);
            Assert.Equal(GiftCardResultCode.Declined, again.ProcessResult);
        }

        [Fact]
        public async Task ClientDown_IsAnError()
        {
            // Stops this test's server before the plugin is built, and the 50 ms delay lets the
            // listener close. ThrowsAnyAsync accepts EngineException or any subclass.
            _cts.Cancel();
            await Task.Delay(50);
            var eft = (IPED)await NewEftAsync();

            await Assert.ThrowsAnyAsync<EngineException>(() => eft.PurchaseAsync(Purchase(10m)));
        }
    }
}
