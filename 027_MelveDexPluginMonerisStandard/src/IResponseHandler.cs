/*
 * Declares the mapping from gateway results to domain types: transaction and receipt responses
 * become a TransactionResponse, a batch response becomes a ReportResponse and a card read becomes
 * a string dictionary. Each of these input types is the output of one IDal Process...Response
 * member. The gift card mappers take the receipt parsing service as a parameter.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using Moneris;
using System.Collections.Generic;

namespace MelveDex.Plugin.Moneris.Standard
{
    internal interface IResponseHandler
    {
        TransactionResponse MonerisTransResponseToTransactionResponse(MonerisTransResponse monerisTransResponse, BaseRequest request);

        TransactionResponse MonerisGetReceiptResponseToTransactionResponse(GetReceiptResponse getReceiptResponse, ReceiptType type);

        ReportResponse MonerisBatchResponseToReportResponse(BatchResponse monerisBatchResponse, ReceiptType type);

        Dictionary<string, string> MonerisCardReadRespsoneToCardDataDictionary(CardReadResponse cardReadResponse);

        TransactionResponse GiftCardReceiptToTransactionResponse(ErnexReceipt receipt, IReceiptParsingService receiptParsingService, string transactionId, string totalAmount, TransactionType type, CurrencyCode currencyCode);

        GiftCardResponse GiftCardReceiptToGiftCardResponse(ErnexReceipt receipt, GiftCardRequest giftCardRequest, GiftCardTransactionType giftCardTransType, IReceiptParsingService receiptParsingService);
    }
}
