/*
 * Checks TransactionResponseValidationService.ValidateTransactionResponse, which returns warning
 * text for a response compared with the expected Purchase type and the flags of the IEFT passed
 * in. Each test starts from a fully set Approved response, changes a few fields or FakeEft flags,
 * and looks for the matching warning phrase. A null result means no warnings and is turned into an
 * empty string so the Contains checks always have text to search.
 */
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using Xunit;

namespace MelveDex.Tests
{
    public class TransactionResponseValidationServiceTests
    {
        /// <summary>
        /// A response with ids, currency, status, method, tender and type all set, so any warning
        /// comes from what a test changes.
        /// </summary>
        private static TransactionResponse Approved() => new TransactionResponse
        {
            Ids = new TransactionIdentification { TransactionId = "T1", EFTTransactionId = "E1" },
            AmountBreakdown = new AmountBreakdown { TotalAmount = 10m, CurrencyCode = CurrencyCode.EUR },
            AuthorizationStatus = AuthorizationStatus.Approved,
            VerificationMethod = EFTVerificationMethod.OnlinePIN,
            TenderType = TenderType.Credit,
            TransactionType = TransactionType.Purchase,
        };

        /// <summary>
        /// The expected type is always Purchase and the last argument is null; a null result
        /// becomes "".
        /// </summary>
        private static string Validate(TransactionResponse response, IEFT eft) =>
            TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, eft, null) ?? "";

        [Fact]
        public void ACompleteResponseGivesNoWarnings()
        {
            Assert.DoesNotContain("TransactionResponse", Validate(Approved(), new FakeEft()));
        }

        [Fact]
        public void MissingIdsCurrencyAndWrongTypeAreWarned()
        {
            var response = Approved();
            response.Ids = null;
            response.AmountBreakdown.CurrencyCode = CurrencyCode.Unknown;
            response.TransactionType = TransactionType.Refund;
            var warnings = Validate(response, new FakeEft());
            Assert.Contains("Ids is null", warnings);
            Assert.Contains("CurrencyCode not set", warnings);
            Assert.Contains("TransactionType is not Purchase", warnings);
        }

        [Fact]
        public void AmountsTokensAndReceiptsAreCheckedAgainstTheFlags()
        {
            var response = Approved();
            response.AmountBreakdown.CashbackAmount = 1m;
            response.AmountBreakdown.TipAmount = 1m;
            response.Token = "tok";
            var warnings = Validate(response, new FakeEft { IsReceiptInResponse = true });
            Assert.Contains("CashbackAmount is more than 0", warnings);
            Assert.Contains("TipAmount is more than 0", warnings);
            Assert.Contains("Token has a value", warnings);
            Assert.Contains("MerchantReceipt not set", warnings);
            // With IsTipFromPOS and IsCashbackOnTerminal set, the same tip no longer draws a
            // warning.
            Assert.DoesNotContain("TipAmount", Validate(response, new FakeEft { IsTipFromPOS = true, IsCashbackOnTerminal = true }));
        }

        [Fact]
        public void NullResponseIsWarned()
        {
            Assert.Contains("TransactionResponse is null", Validate(null, new FakeEft()));
        }
    }
}
