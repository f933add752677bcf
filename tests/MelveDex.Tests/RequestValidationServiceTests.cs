/*
 * Checks the static RequestValidationService rules for purchases and refunds against FakeEft
 * objects, whose capability flags (manual entry, MOTO, voucher, tip on terminal, standalone
 * refund) and types, such as FakeQrEft, decide what is allowed. A failing rule throws either
 * EFTArgumentException naming the offending parameter or EFTException with an error code; a
 * passing call simply returns without throwing.
 */
using MelveDex.Core;
using MelveDex.Domain.EFT;
using Xunit;

namespace MelveDex.Tests
{
    public class RequestValidationServiceTests
    {
        /// <summary>
        /// One logger shared by every call, since the validators take it as an argument.
        /// </summary>
        private static readonly Logger Logger = new Logger();

        /// <summary>
        /// Defaults of id "T1", total 10 and Credit tender pass the base rules, so each test
        /// changes just the field it checks.
        /// </summary>
        private static PurchaseRequest Purchase(TenderType tender = TenderType.Credit) =>
            new PurchaseRequest { TransactionId = "T1", AmountBreakdown = new AmountBreakdown { TotalAmount = 10m }, TenderType = tender };

        [Fact]
        public void BaseRulesNeedAnIdAnAmountAndManualEntrySupport()
        {
            var eft = new FakeEft();
            var noId = Purchase(); noId.TransactionId = null;
            // A null TransactionId is reported with ParamName.TransactionId, and a null
            // AmountBreakdown with ParamName.TotalAmount.
            Assert.Equal(ParamName.TransactionId, Assert.Throws<EFTArgumentException>(() => RequestValidationService.ValidatePurchaseRequest(noId, eft, Logger)).ParamName);
            var noAmount = Purchase(); noAmount.AmountBreakdown = null;
            Assert.Equal(ParamName.TotalAmount, Assert.Throws<EFTArgumentException>(() => RequestValidationService.ValidatePurchaseRequest(noAmount, eft, Logger)).ParamName);
            var manual = Purchase(); manual.ManualEntry = true;
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, Assert.Throws<EFTException>(() => RequestValidationService.ValidatePurchaseRequest(manual, eft, Logger)).ErrorCode);
            manual.ManualEntry = true;
            // The same manual-entry request passes once the EFT reports IsManualEntryFromPOS.
            RequestValidationService.ValidatePurchaseRequest(manual, new FakeEft { IsManualEntryFromPOS = true }, Logger);
        }

        [Theory]
        [InlineData(TenderType.QR)]
        [InlineData(TenderType.GiftCard)]
        [InlineData(TenderType.Installments)]
        [InlineData(TenderType.MOTO)]
        [InlineData(TenderType.Voucher)]
        public void TenderTypesNeedTheMatchingInterfaceOrFlag(TenderType tender)
        {
            // A default FakeEft has neither the flag nor the interface for any of these tenders,
            // so each one throws.
            Assert.Throws<EFTException>(() => RequestValidationService.ValidatePurchaseRequest(Purchase(tender), new FakeEft(), Logger));
        }

        [Fact]
        public void SupportedTenderTypesPass()
        {
            // QR passes through the FakeQrEft type rather than a flag; MOTO and Voucher pass
            // through their flags.
            RequestValidationService.ValidatePurchaseRequest(Purchase(TenderType.QR), new FakeQrEft(), Logger);
            RequestValidationService.ValidatePurchaseRequest(Purchase(TenderType.MOTO), new FakeEft { IsMOTOFromPOS = true }, Logger);
            RequestValidationService.ValidatePurchaseRequest(Purchase(TenderType.Voucher), new FakeEft { IsVoucher = true }, Logger);
        }

        [Fact]
        public void GratuityNeedsTippingOnTheTerminal()
        {
            var request = Purchase(); request.AskGratuity = true;
            // AskGratuity is refused with ParamName.AskGratuity until the EFT reports
            // IsTipOnTerminal.
            Assert.Equal(ParamName.AskGratuity, Assert.Throws<EFTArgumentException>(() => RequestValidationService.ValidatePurchaseRequest(request, new FakeEft(), Logger)).ParamName);
            RequestValidationService.ValidatePurchaseRequest(request, new FakeEft { IsTipOnTerminal = true }, Logger);
        }

        [Fact]
        public void RefundWithoutReferenceNeedsStandaloneRefunds()
        {
            var request = new RefundRequest { TransactionId = "R1", AmountBreakdown = new AmountBreakdown { TotalAmount = 5m } };
            // A refund without OriginalIds fails on ParamName.OriginalIds unless the EFT allows
            // standalone refunds.
            Assert.Equal(ParamName.OriginalIds, Assert.Throws<EFTArgumentException>(() => RequestValidationService.ValidateRefundRequest(request, new FakeEft(), Logger)).ParamName);
            RequestValidationService.ValidateRefundRequest(request, new FakeEft { IsStandaloneRefund = true }, Logger);
            request.OriginalIds = new TransactionIdentification { EFTTransactionId = "E1" };
            // With an EFT reference present, a plain FakeEft accepts the refund.
            RequestValidationService.ValidateRefundRequest(request, new FakeEft(), Logger);
        }
    }
}
