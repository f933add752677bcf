/*
 * Declares builders of customer and merchant receipts from an array of terminal payment receipts.
 * Each takes a flag for whether the receipt is mandatory.
 */
using Adyen.Model.TerminalApi;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    internal interface IReceiptParsingService
    {
        MelveDex.Domain.EFT.Receipt CreateCustomerReceipt(PaymentReceipt[] adyenReceipt, bool mandatory);
        MelveDex.Domain.EFT.Receipt CreateMerchantReceipt(PaymentReceipt[] adyenReceipt, bool mandatory);
    }
}
