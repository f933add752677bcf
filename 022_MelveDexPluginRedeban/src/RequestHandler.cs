/*
 * Turns domain purchase and void requests into Redeban messages built from numbered fields. A
 * purchase becomes two messages: an initialization message that carries the total, then the
 * purchase message with the full amount breakdown. A void becomes one message that points at the
 * original authorization and receipt. Amounts are sent as whole-number strings, and receipts are
 * cut to their last 10 characters. The net and consumption-tax amounts come from AdditionalData
 * when present, otherwise from fallbacks.
 */
using System;
using System.Linq;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Redeban
{
    internal class RequestHandler
    {
        /// <summary>
        /// Always returns exactly two messages, in send order: index 0 is the initialization and
        /// index 1 is the purchase. Both messages use the StandardPurchase transaction code.
        /// </summary>
        internal static RedebanMessage[] CreatePurchaseRequestMessages(PurchaseRequest request, PluginLogger logger)
        {
            RedebanMessage[] redebanRequests = new RedebanMessage[2];

            // Inicializar (paso necesario para enviar el total)
            RedebanMessage initializationMessage = new RedebanMessage();
            Header initializationHeader = new Header(RequestResponseIndicator.MessageRequest, TransactionCode.StandardPurchase, logger);
            initializationMessage.Header = initializationHeader;
            // The second Field argument matches the limits enforced elsewhere: 10 characters for
            // the staff id and the receipt, and 12 for amounts.
            initializationMessage.AddFields(new Field((short)33, (short)10, request.StaffId)); // 33 ID Cajero
            // The total is sent in both messages.
            initializationMessage.AddFields(new Field((short)40, (short)12, GetAmount(request.AmountBreakdown.TotalAmount))); // 40 Valor Total
            initializationMessage.AddFields(new Field((short)69, (short)2, @"0")); // 69  MSI
            initializationMessage.AddFields(new Field((short)93, (short)1, @"0")); // 93  Secundario
            redebanRequests[0] = initializationMessage;

            // Compra
            RedebanMessage purchaseMessage = new RedebanMessage();
            Header purchaseHeader = new Header(RequestResponseIndicator.MessageRequest, TransactionCode.StandardPurchase, logger);
            purchaseMessage.Header = purchaseHeader;
            purchaseMessage.AddFields(new Field((short)40, (short)12, GetAmount(request.AmountBreakdown.TotalAmount))); // 40 Valor Total
            purchaseMessage.AddFields(new Field((short)41, (short)12, GetAmount(request.AmountBreakdown.TaxAmount))); // 41 IVA
            // Uses NET_AMOUNT from AdditionalData if present, otherwise total minus tax.
            purchaseMessage.AddFields(new Field((short)42, (short)12, GetNetAmount(request))); // 42 Valor neto
            purchaseMessage.AddFields(new Field((short)43, (short)12, GetAmount(request.AmountBreakdown.TipAmount))); // 43 Propina
            purchaseMessage.AddFields(new Field((short)44, (short)12, GetINCAmount(request))); // 44 Impoconsumo
            // Trimmed by FormatReceipt so it fits the 10-character field.
            purchaseMessage.AddFields(new Field((short)66, (short)10, FormatReceipt(request.MerchantOrderId))); // 66 MerchantOrderId in EFT POS -> Recibo
            purchaseMessage.AddFields(new Field((short)33, (short)10, request.StaffId)); // 33 ID Cajero
            redebanRequests[1] = purchaseMessage;

            return redebanRequests;
        }

        internal static RedebanMessage CreateVoidRequest(VoidRequest request, string password, PluginLogger logger)
        {
            RedebanMessage redebanRequest = new RedebanMessage();

            Header header = new Header(RequestResponseIndicator.MessageRequest, TransactionCode.Void, logger);
            redebanRequest.Header = header;
            // Validation has already required this authorization id to be non-empty. It is sent as
            // given, in a 6-character field.
            redebanRequest.AddFields(new Field((short)65, (short)6, request.OriginalIds.EFTTransactionId)); // 65 EFTTransactionID -> Autorización
            redebanRequest.AddFields(new Field((short)66, (short)10, FormatReceipt(request.OriginalIds.MerchantOrderId))); // 66 MerchantOrderId in EFT POS -> Original Recibo
            // The caller supplies the void password, which is written into a 4-character field.
            redebanRequest.AddFields(new Field((short)84, (short)4, password)); // 84 Contraseña de anulación
            redebanRequest.AddFields(new Field((short)33, (short)10, request.StaffId)); // 33 ID Cajero

            return redebanRequest;
        }

        /// <summary>
        /// Casting to ulong drops the fraction: 1234.99 becomes "1234". A value of -1 or lower
        /// throws OverflowException.
        /// </summary>
        private static string GetAmount(decimal amount) => ((ulong)amount).ToString();
        /// <summary>
        /// Takes the first entry whose key matches NET_AMOUNT exactly and uses its text as is. If
        /// AdditionalData is null, has no match, or the value is null, it falls back: total 1000
        /// minus tax 160 gives "840".
        /// </summary>
        private static string GetNetAmount(BaseRequest request) => request.AdditionalData?.FirstOrDefault(data => "NET_AMOUNT".Equals(data.Key))?.Value
                                                                   ?? GetAmount(request.AmountBreakdown.TotalAmount - request.AmountBreakdown.TaxAmount);
        /// <summary>
        /// Defaults to "0" when INC_AMOUNT is absent.
        /// </summary>
        private static string GetINCAmount(BaseRequest request) => request.AdditionalData?.FirstOrDefault(data => "INC_AMOUNT".Equals(data.Key))?.Value ?? "0";

        /// <summary>
        /// A null receipt becomes an empty string. A 13-character "ABC1234567890" becomes
        /// "1234567890", and receipts of 10 characters or fewer pass through unchanged.
        /// </summary>
        private static string FormatReceipt(string receipt)
        {
            // El recibo debe tener máx 10 caracteres según el adaptador EPOSConnect,
            // se conservan los últimos 10 caracteres.

            if (receipt == null)
            {
                return string.Empty;
            }

            return receipt.Length > 10 ? receipt.Substring(receipt.Length - 10) : receipt;
        }
    }
}
