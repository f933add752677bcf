/*
 * Declares the data access layer. Terminal commands travel as strings: ProcessRequestAsync takes a
 * request string and yields a response string. The Process...Response members then either turn
 * such a string into the typed result that IResponseHandler maps or return no result, as they do
 * for pairing, unpairing, init, update and tip setup. Gift card members instead take the typed
 * request objects that IRequestHandler's gift card builders return, and they yield an
 * ErnexReceipt.
 */
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using Moneris;

namespace MelveDex.Plugin.Moneris.Standard
{
    public interface IDal
    {
        event EFTProgressUpdate ProgressUpdateEvent;

        Task<string> ProcessRequestAsync(string request);
        Task<MonerisTransResponse> ProcessEFTResponse(string response, BaseRequest request);
        Task<GetReceiptResponse> ProcessGetReceiptResponse(string response, ReceiptType type);
        Task<BatchResponse> ProcessBatchResponse(string response, string txnType);
        Task<CardReadResponse> ProcessCardReadResponse(string response);
        Task ProcessPairResponse(string response);
        Task ProcessUnPairResponse(string response);
        Task ProcessInitTerminalResponse(string response);
        Task ProcessUpdateResponse(string response);
        Task ProcessSetTipEnablementResponse(string response);

        Task<ErnexReceipt> ProcessInitGiftCardRequestAsync(ErnexInitialization ernexInitialization);
        Task<ErnexReceipt> ProcessActivateGiftCardRequestAsync(EncErnexGiftActivation ernexGiftActivation);
        Task<ErnexReceipt> ProcessDeactivateGiftCardRequestAsync(EncErnexGiftDeactivation ernexGiftDeactivation);
        Task<ErnexReceipt> ProcessBalanceInquiryGiftCardRequestAsync(EncErnexGiftCardInq ernexGiftCardInq);
        Task<ErnexReceipt> ProcessGiftCardPurchaseRequestAsync(EncErnexGiftPurchase request);
        Task<ErnexReceipt> ProcessGiftCardRefundRequestAsync(EncErnexGiftIndRefund ernexGiftRefund);
        Task<ErnexReceipt> ProcessGiftCardVoidRequestAsync(ErnexGiftVoid ernexGiftVoid);
    }
}
