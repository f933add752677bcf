/*
 * Declares receipt builders for payment and payment-inquiry responses, each taking body, header,
 * receipt type and a width.
 */
namespace MelveDex.Plugin.Tellador
{
    using MelveDex.Domain.EFT;
    using TelreVia.Models;

    internal interface IReceiptHandler
    { 
        Receipt CreateReceipt(PaymentResponseBody body, ResponseHeader header, ReceiptType type, int width);

        Receipt CreateInquiryReceipt(PaymentInquiryResponseBody body, ResponseHeader header, ReceiptType type, int width);
    }
}
