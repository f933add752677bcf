/*
 * Runs the RenbeNor plugin through EAManagement against a RenbeNorStandIn that listens on a main
 * port and on the same port plus 1000. InitializeAsync starts the service, writes the IP and both
 * ports into settings before InitAsync, keeps the plugin as the concrete EFT type and records
 * every ProgressUpdate message in a locked list. Tests then run transactions, verification round
 * trips and reports through that one EFT instance, and DisposeAsync cancels the service and awaits
 * its task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RenbeNor;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The RenbeNor plugin (045) through EAManagement → GetEFT, against its stand-in (card service
    /// channel on a free port, message server on port + 1000), both started here.
    /// </summary>
    public class RenbeNorTests : IAsyncLifetime
    {
        /// <summary>
        /// Cancelled in DisposeAsync; the service task started in InitializeAsync ends on it.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private int _port;
        /// <summary>
        /// Kept so DisposeAsync can wait for the service to finish after cancelling it.
        /// </summary>
        private Task _standIn;
        private EAManagement _eam;
        /// <summary>
        /// Holds the concrete EFT type, so purchase, verification and report calls are reached
        /// without casting to each interface.
        /// </summary>
        private EFT _eft;
        /// <summary>
        /// Filled by the ProgressUpdate handler and read by assertions, always under a lock on the
        /// list itself.
        /// </summary>
        private readonly List<string> _progress = new List<string>();

        public async Task InitializeAsync()
        {
            // The service and SecondaryPort both use _port + 1000, so the port is asked for as a
            // pair with that offset.
            _port = StandInPorts.FreePair(1000);
            _standIn = new RenbeNorStandIn().RunAsync(_port, _stop.Token);
            // Including the port in the name keeps each instance's EAManagement name distinct.
            _eam = new EAManagement("renbenor-test-" + _port);
            var settings = _eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, _port);
            settings.UpdateValue(SettingType.SecondaryPort, _port + 1000);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            await _eam.InitAsync();
            _eft = (EFT)_eam.GetEFT();
            _eft.ProgressUpdate += message => { lock (_progress) _progress.Add(message); };
        }

        public async Task DisposeAsync()
        {
            _stop.Cancel();
            // Errors from the service task, including cancellation, are swallowed so that teardown
            // itself never fails a test.
            try { await _standIn; } catch { }
        }

        /// <summary>
        /// Cashback defaults to 0, and every amount is in NOK.
        /// </summary>
        private static PurchaseRequest Purchase(string id, decimal amount, decimal cashback = 0) => new PurchaseRequest
        {
            TransactionId = id,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CashbackAmount = cashback, CurrencyCode = CurrencyCode.NOK },
        };

        [Fact]
        public async Task Purchase_IsApproved_WithReceiptsAndDisplayText()
        {
            // 125.50 with 20 cashback: both amounts must come back unchanged, and the display text
            // joins amount and prompt without a space, as in "125.50 NOKInsert card".
            var response = await _eft.PurchaseAsync(Purchase("1001", 125.50m, 20m));

            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal("1001", response.Ids.TransactionId);
            Assert.Equal(125.50m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(20m, response.AmountBreakdown.CashbackAmount);
            Assert.Equal(CurrencyCode.NOK, response.AmountBreakdown.CurrencyCode);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            Assert.Matches(@"^\*{12}\d{4}$", response.CardDetails.CardNumber);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
            Assert.Equal(6, response.Ids.AuthCode.Length);
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line == "MERCHANT COPY");
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line == "CUSTOMER COPY");
            lock (_progress) Assert.Contains("125.50 NOKInsert card", _progress);
        }

        [Fact]
        public async Task Purchase_Declined_IsAnError()
        {
            // 10.13 is expected to be refused, which the plugin reports as ResultCode.Error with
            // the message Failure instead of throwing.
            var response = await _eft.PurchaseAsync(Purchase("1002", 10.13m));
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal("Failure", response.EftMessage);
        }

        [Fact]
        public async Task Refund_IsApproved()
        {
            // Has no OriginalIds, so an unreferenced refund is expected to be approved.
            var response = await _eft.RefundAsync(new RefundRequest
            {
                TransactionId = "2001",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 40m, CurrencyCode = CurrencyCode.NOK },
            });
            Assert.Equal(TransactionType.Refund, response.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(40m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Void_RefundsTheOriginalOnce()
        {
            var sale = await _eft.PurchaseAsync(Purchase("3001", 60m));
            var request = new VoidRequest
            {
                TransactionId = "3002",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 60m, CurrencyCode = CurrencyCode.NOK },
                OriginalIds = sale.Ids,
            };
            var voided = await _eft.VoidAsync(request);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);

            // Only the transaction id changes, so the second void of the same original must come
            // back with ResultCode.Error.
            request.TransactionId = "3003";
            var again = await _eft.VoidAsync(request);
            Assert.Equal(ResultCode.Error, again.ResultCode);
        }

        [Fact]
        public async Task LastTransaction_And_Raw_RepeatTheLastMessage()
        {
            // Before any transaction there is nothing to repeat, so an EngineException or any type
            // derived from it is expected.
            await Assert.ThrowsAnyAsync<EngineException>(() => _eft.GetLastTransactionAsync());
            await _eft.PurchaseAsync(Purchase("4001", 33m));

            // Must return the purchase just made, with its id, type and amount.
            var last = await _eft.GetLastTransactionAsync();
            Assert.Equal("4001", last.Ids.TransactionId);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal(33m, last.AmountBreakdown.TotalAmount);
            Assert.False(string.IsNullOrEmpty(await _eft.GetLastRawTransactionDataAsync()));
        }

        [Theory]
        [InlineData(true, ResultCode.Success)]
        [InlineData(false, ResultCode.Error)]
        public async Task SignatureVerification_TheCashiersAnswerDecides(bool signatureOk, ResultCode result)
        {
            // 750 is expected to need a signature, so the purchase returns WaitingForInput with
            // exactly one prompt instead of a final result.
            var pending = await _eft.PurchaseAsync(Purchase("5001", 750m));
            Assert.Equal(ResultCode.SignatureVerificationNeeded, pending.ResultCode);
            Assert.Equal(AuthorizationStatus.WaitingForInput, pending.AuthorizationStatus);
            var prompt = Assert.Single(pending.VerificationInfo);
            Assert.Equal("Signature OK?", prompt.DisplayText);

            // The cashier's answer is sent with pending.Ids so that the same transaction
            // continues: true gives Success with method Signature, and false gives Error with
            // method Unknown.
            var final = await _eft.VerifyAsync(new List<Verification> { new Verification { VerificationType = VerificationType.Signature, Value = signatureOk } }, pending.Ids);

            Assert.Equal(result, final.ResultCode);
            Assert.Equal(signatureOk ? EFTVerificationMethod.Signature : EFTVerificationMethod.Unknown, final.VerificationMethod);
        }

        [Fact]
        public async Task CardDataVerification_TheTypedDigitsArePrinted()
        {
            // 20.77 is expected to ask for card data, and the four typed digits then appear after
            // twelve asterisks in the card number.
            var pending = await _eft.PurchaseAsync(Purchase("6001", 20.77m));
            Assert.Equal(ResultCode.VerifyCardData, pending.ResultCode);

            var final = await _eft.VerifyAsync(new List<Verification> { new Verification { VerificationType = VerificationType.CardData, Value = "4321" } }, pending.Ids);

            Assert.Equal(AuthorizationStatus.Approved, final.AuthorizationStatus);
            Assert.Equal("************4321", final.CardDetails.CardNumber);
        }

        [Fact]
        public async Task ZReport_TotalsPerType_ThenAnEmptyBatch()
        {
            // Two purchases and a refund go into the batch, and the two purchases must show up as
            // a payment count of 2.
            await _eft.PurchaseAsync(Purchase("7001", 10m));
            await _eft.PurchaseAsync(Purchase("7002", 15m));
            await _eft.RefundAsync(new RefundRequest { TransactionId = "7003", AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.NOK } });

            var report = await _eft.ZReportAsync();

            var lines = report.Receipt.Lines.Select(l => l.Line).ToList();
            // Lines are checked only by prefix and suffix, so the padding between a label and its
            // value can change without breaking the test.
            Assert.StartsWith("Workstaion ID:", lines[0]);
            Assert.EndsWith("MelriVikPos", lines[0]);
            Assert.Contains(lines, l => l.StartsWith("Payment Type:") && l.EndsWith("CardPayment"));
            Assert.Contains(lines, l => l.StartsWith("Number of Payments:") && l.EndsWith("2"));
            Assert.Contains(lines, l => l.StartsWith("=") );
            // The first Z report empties the batch, so a second one straight after it must throw
            // EmptyBatch.
            var ex = await Assert.ThrowsAsync<EFTException>(() => _eft.ZReportAsync());
            Assert.Equal(EFTException.EFTErrorCode.EmptyBatch, ex.ErrorCode);
        }

        [Fact]
        public async Task XReport_IsNotSupported()
        {
            var ex = await Assert.ThrowsAsync<EFTException>(() => _eft.XReportAsync());
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, ex.ErrorCode);
        }

        [Fact]
        public async Task Purchase_NoTerminal_IsACommunicationFailure()
        {
            // A fresh free port with nothing listening replaces MainPort after init, and the
            // purchase must then fail with CommunicationFailure, so the port is read at call time.
            _eam.GetSettingsService().UpdateValue(SettingType.MainPort, StandInPorts.Free());
            var ex = await Assert.ThrowsAsync<EAException>(() => _eft.PurchaseAsync(Purchase("8001", 1m)));
            Assert.Equal(EAException.EAErrorCode.CommunicationFailure, ex.ErrorCode);
        }
    }
}
