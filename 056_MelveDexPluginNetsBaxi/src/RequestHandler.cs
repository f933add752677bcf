/*
 * Builds the argument objects that the BBS.BAXI library consumes. Money transactions become
 * TransferAmountArgs, a card read becomes SendTldArgs carrying a tag-length-data record, and
 * administrative commands become AdministrationArgs with a fixed code. Every builder is static and
 * stateless, and the caller supplies the operator id. Amounts are converted to hundredths by
 * multiplying by 100 and casting to int, which truncates any fraction. Slots 2 and 3 of each
 * transfer default to type 48 with a zero amount, except for a cashback purchase or forced-offline
 * request.
 */
using BBS.BAXI;
using MelveDex.Domain.EFT;
using System.Text;
using Baxi.NewtonSoft.Json;

namespace MelveDex.Plugin.Nets.Baxi
{
    public class RequestHandler
    {
        /// <summary>
        /// Slot 1 always holds the full total in hundredths. When cashback is present, slot 2 holds
        /// the total minus the cashback and slot 1's type switches from 48 to 51. Example: total
        /// 100.00 with cashback 20.00 gives Type1 51, Amount1 10000, Amount2 8000. With no cashback
        /// it gives Type1 48 and Amount2 0.
        /// </summary>
        public static TransferAmountArgs CreatePurchaseRequest(PurchaseRequest purchaseRequest, string operID)
        {
            // Only a strictly positive cashback counts, so zero or negative cashback produces a
            // plain purchase.
            var isCashback = purchaseRequest.AmountBreakdown.CashbackAmount > 0 ? true : false;
            // Baxi uses cents so multiply by 100
            var amount = ((int)(purchaseRequest.AmountBreakdown.TotalAmount * 100)) - ((int)(purchaseRequest.AmountBreakdown.CashbackAmount * 100));
            // Total and cashback are truncated separately before subtracting. For example, total
            // 10.009 with cashback 0.004 gives 1000 - 0 = 1000.
            return new TransferAmountArgs
            {
                OperID = operID,
                HostData = purchaseRequest.MerchantOrderId,
                Type1 = isCashback ? 51 : 48,
                Amount1 = (int)(purchaseRequest.AmountBreakdown.TotalAmount * 100),
                Type2 = 48,
                Amount2 = isCashback ? amount : 0,
                Type3 = 48,
                Amount3 = 0
            };
        }

        /// <summary>
        /// Uses the same slot-2 cashback arithmetic as a purchase, but Type1 is fixed at 64 whether
        /// or not cashback is present. This builder also sets AuthCode, which the other transfer
        /// builders leave unset.
        /// </summary>
        public static TransferAmountArgs CreateForceOfflineRequest(PurchaseRequest purchaseRequest, string operID)
        {
            var isCashback = purchaseRequest.AmountBreakdown.CashbackAmount > 0 ? true : false;
            // Baxi uses cents so multiply by 100
            var amount = ((int)(purchaseRequest.AmountBreakdown.TotalAmount * 100)) - ((int)(purchaseRequest.AmountBreakdown.CashbackAmount * 100));
            return new TransferAmountArgs
            {
                OperID = operID,
                HostData = purchaseRequest.MerchantOrderId,
                Type1 = 64,
                Amount1 = (int)(purchaseRequest.AmountBreakdown.TotalAmount * 100),
                Type2 = 48,
                Amount2 = isCashback ? amount : 0,
                Type3 = 48,
                Amount3 = 0,
                AuthCode = ""
            };
        }

        /// <summary>
        /// Carries only the refund total in slot 1; any cashback in the breakdown is not used.
        /// </summary>
        public static TransferAmountArgs CreateRefundRequest(RefundRequest refundRequest, string operID)
        {
            // Baxi uses cents so multiply by 100
            return new TransferAmountArgs
            {
                OperID = operID,
                HostData = refundRequest.MerchantOrderId,
                Type1 = 49,
                Amount1 = (int)(refundRequest.AmountBreakdown.TotalAmount * 100),
                Type2 = 48,
                Amount2 = 0,
                Type3 = 48,
                Amount3 = 0
            };
        }

        /// <summary>
        /// The original transaction id is wrapped in serialized BaxiOptionalData before being
        /// placed in OptionalData, unlike the pre-auth builders, which pass their id unwrapped.
        /// </summary>
        public static TransferAmountArgs CreateVoidRequest(VoidRequest voidRequest, string operID)
        {
            // A missing OriginalIds object passes null, which the helper replaces with an empty
            // string. OptionalData is therefore always a serialized object, never null.
            var originalEFTTransactionId = GetEFTTransactionIdBaxiString(voidRequest.OriginalIds?.EFTTransactionId);

            // Baxi uses cents so multiply by 100
            return new TransferAmountArgs
            {
                OperID = operID,
                HostData = voidRequest.MerchantOrderId,
                Type1 = 50,
                Amount1 = (int)(voidRequest.AmountBreakdown.TotalAmount * 100),
                Type2 = 48,
                Amount2 = 0,
                Type3 = 48,
                Amount3 = 0,
                OptionalData = originalEFTTransactionId
            };
        }
        /// <summary>
        /// Type 52 with the total in slot 1; no original id is attached.
        /// </summary>
        public static TransferAmountArgs CreatePreAuthRequest(PurchaseRequest purchaseRequest, string operID)
        {
            return new TransferAmountArgs
            {
                OperID = operID,
                HostData = purchaseRequest.MerchantOrderId,
                Type1 = 52,
                Amount1 = (int)(purchaseRequest.AmountBreakdown.TotalAmount * 100),
                Type2 = 48,
                Amount2 = 0,
                Type3 = 48,
                Amount3 = 0
            };
        }

        /// <summary>
        /// The pre-auth finalize, update and cancel builders pass OriginalIds.AdditionalId
        /// directly. OptionalData is null when OriginalIds is missing.
        /// </summary>
        public static TransferAmountArgs CreateFinalizePreAuthRequest(FinalizePreAuthRequest finalizePreAuthRequest, string operID)
        {
            return new TransferAmountArgs
            {
                OperID = operID,
                HostData = finalizePreAuthRequest.MerchantOrderId,
                Type1 = 67,
                Amount1 = (int)(finalizePreAuthRequest.AmountBreakdown.TotalAmount * 100),
                Type2 = 48,
                Amount2 = 0,
                Type3 = 48,
                Amount3 = 0,
                OptionalData = finalizePreAuthRequest.OriginalIds?.AdditionalId
            };
        }

        public static TransferAmountArgs CreateUpdatePreAuthRequest(PurchaseRequest purchaseRequest, string operID)
        {
            return new TransferAmountArgs
            {
                OperID = operID,
                HostData = purchaseRequest.MerchantOrderId,
                Type1 = 65,
                Amount1 = (int)(purchaseRequest.AmountBreakdown.TotalAmount * 100),
                Type2 = 48,
                Amount2 = 0,
                Type3 = 48,
                Amount3 = 0,
                OptionalData = purchaseRequest.OriginalIds?.AdditionalId
            };
        }

        public static TransferAmountArgs CreateCancelPreAuthRequest(VoidRequest voidRequest, string operID)
        {
            return new TransferAmountArgs
            {
                OperID = operID,
                HostData = voidRequest.MerchantOrderId,
                Type1 = 66,
                Amount1 = (int)(voidRequest.AmountBreakdown.TotalAmount * 100),
                Type2 = 48,
                Amount2 = 0,
                Type3 = 48,
                Amount3 = 0,
                OptionalData = voidRequest.OriginalIds?.AdditionalId
            };
        }

        /// <summary>
        /// Sends a zero amount and sets no HostData, so nothing from the gift-card request reaches
        /// the terminal.
        /// </summary>
        public static TransferAmountArgs CreateBalanceInquiryRequest(GiftCardRequest giftCardRequest, string operID)
        {
            return new TransferAmountArgs
            {
                OperID = operID,
                Type1 = 54,
                Amount1 = 0,
                Type2 = 48,
                Amount2 = 0,
                Type3 = 48,
                Amount3 = 0
            };
        }

        /// <summary>
        /// Like the balance inquiry, this sets no HostData; only the total from the gift-card
        /// request is used.
        /// </summary>
        public static TransferAmountArgs CreateDepositRequest(GiftCardRequest giftCardRequest, string operID)
        {
            return new TransferAmountArgs
            {
                OperID = operID,
                Type1 = 56,
                Amount1 = (int)(giftCardRequest.AmountBreakdown.TotalAmount * 100),
                Type2 = 48,
                Amount2 = 0,
                Type3 = 48,
                Amount3 = 0
            };
        }

        /// <summary>
        /// Sends tag "3001" with empty data, so the record's length field is "0000".
        /// </summary>
        public static SendTldArgs CreateCardReadRequest()
        {
            return CreateSendTldRequest("3001", string.Empty);
        }

        /// <summary>
        /// Builds one record in the form tag, field separator, four-digit length, field separator,
        /// data, record separator, and then encodes it as ASCII bytes. For example, tag "3001" with
        /// data "AB" gives "3001", char 31, "0002", char 31, "AB", char 30. A null data argument
        /// throws on data.Length.
        /// </summary>
        public static SendTldArgs CreateSendTldRequest(string tag, string data)
        {
            var fieldSep = (char)31;
            var recordSep = (char)30;

            var format = "0000";
            // Length counts characters and is zero-padded to at least four digits. Data of 10000
            // or more characters yields a five-digit field.
            var length = data.Length.ToString(format);

            var tlv = tag + fieldSep + length + fieldSep + data + recordSep;

            // ASCII encoding turns each non-ASCII character into a replacement byte, so the bytes
            // sent can differ from the data string.
            return new SendTldArgs("REQ", Encoding.ASCII.GetBytes(tlv));
        }

        /// <summary>
        /// Each administrative builder differs only in its fixed AdmCode, which selects the
        /// terminal command; no transaction data is included.
        /// </summary>
        public static AdministrationArgs CreateGetLastTransactionRequest(string operID)
        {
            return new AdministrationArgs
            {
                AdmCode = 12605,
                OperID = operID
            };
        }

        public static AdministrationArgs CreateGetLastReceiptRequest(string operID)
        {
            return new AdministrationArgs
            {
                AdmCode = 12604,
                OperID = operID
            };
        }

        public static AdministrationArgs CreateGetXReportRequest(string operID)
        {
            return new AdministrationArgs
            {
                AdmCode = 12598,
                OperID = operID
            };
        }

        public static AdministrationArgs CreateGetZReportRequest(string operID)
        {
            return new AdministrationArgs
            {
                AdmCode = 12599,
                OperID = operID
            };
        }

        public static AdministrationArgs CreateSettlementRequest(string operID)
        {
            return new AdministrationArgs
            {
                AdmCode = 12592,
                OperID = operID
            };
        }

        public static AdministrationArgs CreateCancelRequest(string operID)
        {
            return new AdministrationArgs
            {
                AdmCode = 12594,
                OperID = operID
            };
        }

        public static AdministrationArgs CreateSilentCancelRequest(string operID)
        {
            return new AdministrationArgs
            {
                AdmCode = 12603,
                OperID = operID
            };
        }

        /// <summary>
        /// Serializes a BaxiOptionalData object whose transaction reference is set to the given id.
        /// A null id is sent as an empty string, so the result is always a JSON string.
        /// </summary>
        private static string GetEFTTransactionIdBaxiString(string originalEFTTransactionId)
        {
            if (originalEFTTransactionId is null)
            {
                originalEFTTransactionId = string.Empty;
            }
            var jobj = new BaxiOptionalData();
            jobj.SetTxnref(originalEFTTransactionId);
            return JsonConvert.SerializeObject(jobj);
        }
    }
}
