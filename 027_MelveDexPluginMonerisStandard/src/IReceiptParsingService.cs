/*
 * Declares how an ErnexReceipt from a gift card operation becomes a Receipt of the given
 * ReceiptType, with one builder per operation. The purchase and void or refund builders also take
 * the transaction id and the total as text. IResponseHandler's gift card mappers receive this
 * service as an argument.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using Moneris;

namespace MelveDex.Plugin.Moneris.Standard
{
    internal interface IReceiptParsingService
    {
        Receipt GetPurchaseReceipt(ErnexReceipt monerisReceipt, ReceiptType type, string transactionId, string totalAmount, CurrencyCode currencyCode);
        Receipt GetActivationReceipt(ErnexReceipt monerisReceipt, ReceiptType type, string transactionId, CurrencyCode currencyCode);
        Receipt GetDeactivationReceipt(ErnexReceipt monerisReceipt, ReceiptType type, CurrencyCode currencyCode);
        Receipt GetInquiryReceipt(ErnexReceipt monerisReceipt, ReceiptType type, CurrencyCode currencyCode);
        Receipt GetVoidRefundReceipt(ErnexReceipt monerisReceipt, ReceiptType type, string transactionId, string totalAmount, CurrencyCode currencyCode);
        void LogReceiptData(ErnexReceipt monerisReceipt);
    }
}
