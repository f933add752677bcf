/*
 * Declares the builders of outgoing requests. Terminal operations, from init and pairing through
 * purchase, refund, void, receipt, batch and tip setup, are returned as strings, the form
 * IDal.ProcessRequestAsync takes. Gift card operations are returned as typed objects, each
 * matching the parameter of one IDal gift card method. The activation, deactivation, balance,
 * purchase and refund builders also take encrypted card data, while the void builder takes an EFT
 * transaction id and no card data.
 */
using MelveDex.Domain.EFT;
using Moneris;

namespace MelveDex.Plugin.Moneris.Standard
{
    public interface IRequestHandler
    {
        string CreateInitRequest();

        string CreatePairRequest(string pin = null);

        string CreateUnpairRequest();

        string CreateCashbackAllowanceRequest(PurchaseRequest pPurchaseRequest, string txnType);

        string CreateSurchargeAllowanceRequest();

        string CreatePurchaseRequest(PurchaseRequest pPurchaseRequest, string txnType);

        /// <summary>
        /// FinalizePreAuthRequest is also the parameter of the second VerifyRequestData overload in
        /// IDataValidationService.
        /// </summary>
        string CreateFinalizePreAuthRequest(FinalizePreAuthRequest finalizePreAuthRequest, string txnType);

        string CreateRefundRequest(RefundRequest pRefundRequest);

        string CreateVoidRequest(VoidRequest pVoidRequest);

        string CreateGetReceiptRequest(ReceiptType type);

        string CreateEncryptedCardReadRequest();

        string CreateBatchRequest(string txnType);

        string CreateUpdateTerminal();

        string CreateTipEnablementRequest();

        ErnexInitialization CreateInitGiftCardRequest();

        EncErnexGiftActivation CreateActivateGiftCardRequest(GiftCardRequest giftCardRequest, string encryptedCardData);

        EncErnexGiftDeactivation CreateDeactivateGiftCardRequest(GiftCardRequest giftCardRequest, string encryptedCardData);

        EncErnexGiftCardInq CreateBalanceInquiryGiftCardRequest(GiftCardRequest giftCardRequest, string encryptedCardData);

        EncErnexGiftPurchase CreateVerifyGiftCardPurchaseRequest(string transactionId, decimal totalAmount, string cardVerificationNumber, string encryptedCardData);

        EncErnexGiftIndRefund CreateVerifyGiftCardRefundRequest(string transactionId, decimal totalAmount, string referenceNumber, string cardVerificationNumber, string encryptedCardData);

        ErnexGiftVoid CreateVerifyGiftCardVoidRequest(string transactionId, string eftTransactionId, string cardVerificationNumber);
    }
}
