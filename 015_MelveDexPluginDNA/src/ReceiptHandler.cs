/*
 * Builds a printable Receipt from terminal TransactionDetails as an ordered list of lines. It
 * starts with a header: merchant name, address lines, date and payment id. Merchant and terminal
 * ids follow, masked or in full, then card and EMV data. The amount is converted from minor units,
 * centered status lines come next, and a copy marker closes the receipt. Each helper appends to
 * the Receipt it is given and returns it, so GetReceipt reassigns final after every call and the
 * order of calls fixes the printed order. The width value drives alignment, separator length and
 * centering through ReceiptService.
 */
using System;
using MelveDex.Domain.EFT;
using MelveDex.Core;
using MelveDex.Plugin.DNA.Responses;
using TransactionDetails = MelveDex.Plugin.DNA.Responses.TransactionDetails;

namespace MelveDex.Plugin.DNA
{
    internal class ReceiptHandler : IReceiptHandler, IReceiptParser
    {
        public Receipt GetReceipt(TransactionDetails response, ReceiptType type, int width)
        {
            var final = new Receipt(type);

            final.Lines.Add(new ReceiptLine { Line = response.MerchantName });
            // Each element of the location array becomes its own line, in array order.
            final = SplitAddress(final, response.MerchantLocation);
            final.Lines.Add(new ReceiptLine { Line = response.TransDateTime });
            final = SplitPaymentID(final, response.PaymentId);

            final = MaskIDs(final, response, type, width);
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("AID: ", response.EmvAid, width) });
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("RECEIPT NO: ", response.ReceiptNumber.ToString(), width) });
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("APP SEQ: ", response.CardPanSequenceNumber, width) });
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", GetPaymentMethod(response.CardType), width) });
            final.Lines.Add(new ReceiptLine { Line = response.CardScheme });
            final.Lines.Add(new ReceiptLine { Line = response.CardPan });
            final.Lines.Add(new ReceiptLine { Line = response.TransType });
            // AmountTrans is divided by 100, so 1250 gives the decimal 12.5. ToString uses the
            // current culture, so the decimal separator can differ between machines.
            var transAmount = (Convert.ToDecimal(response.AmountTrans) / 100.0M).ToString();
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("AMOUNT ", transAmount + " " + response.CurrencyCode, width) });
            // A separator of exactly width dashes; a negative width makes the string constructor
            // throw.
            final.Lines.Add(new ReceiptLine { Line = new string('-', width) });
            // TOTAL repeats the AMOUNT value, because no other sums are added to it.
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TOTAL ", transAmount + " " + response.CurrencyCode, width) });
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine(GetAuthStatusString(response.TransApproved, response.TransCancelled), width) });
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("RESPONSE CODE: " + response.ResponseCode, width) });
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine(GetVerificationMethodString(response.CvmSigRequired, response.CvmPinVerified), width) });
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("AUTH CODE: " + response.AuthorisationCode, width) });
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("REFERENCE: " + response.MerchantReference, width) });
            final = CustomerOrMerchantCopy(final, type, width);

            return final;
        }

        public string GetPaymentMethod(string method)
        {
            // Matching is exact and case-sensitive; any other value, null included, prints
            // UNKNOWN.
            return method switch
            {
                "EMV" => "CHIP",
                "MSR" => "SWIPE",
                "CTLS" => "CONTACTLESS",
                "Manual" => "MANUAL ENTRY",
                _ => "UNKNOWN",
            };
        }

        public string GetVerificationMethodString(bool signature, bool pin)
        {
            // The combined case is tested first, so when both flags are true the single-method
            // texts are never returned.
            if (signature && pin)
                return "PIN & SIGNATURE VERIFICATION";
            if (signature)
                return "SIGNATURE VERIFICATION";
            if (pin)
                return "PIN VERIFICATION";

            return "NO CARDHOLDER VERIFICATION";
        }

        public string GetAuthStatusString(bool approved, bool canceled)
        {
            // Cancellation is checked before approval, so a transaction flagged as both cancelled
            // and approved prints CANCELED.
            if (canceled)
                return "CANCELED";
            else if (approved)
                return "AUTHORISED";
            else
                return "DECLINED";
        }

        public Receipt SplitAddress(Receipt final, string[] address)
        {
            foreach (var line in address)
            {
                final.Lines.Add(new ReceiptLine { Line = line });
            }

            return final;
        }

        public Receipt SplitPaymentID(Receipt final, string paymentID)
        {
            if (string.IsNullOrEmpty(paymentID))
            {
                return final;
            }

            // "A/B/C" prints "A/B", dropping everything after the second part. "ABC" has no slash
            // and prints unchanged. "/B" prints "/B".
            string[] splitID = paymentID.Split('/');
            if (splitID.Length > 1)
            {
                final.Lines.Add(new ReceiptLine { Line = splitID[0] + "/" + splitID[1] });
                return final;
            }
            final.Lines.Add(new ReceiptLine { Line = splitID[0] }); //paymentID
            return final;
        }

        public Receipt MaskIDs(Receipt final, TransactionDetails response, ReceiptType type, int width)
        {
            if (type == ReceiptType.Customer)
            {
                // Only the last four characters stay visible: a nine-character MID "123456789"
                // becomes five asterisks plus "6789". Ids of four characters or fewer get no
                // asterisks and print in full.
                var len = response.MerchantId.Length - 4 > 0 ? response.MerchantId.Length - 4 : 0;
                var leng = response.TerminalId.Length - 4 > 0 ? response.TerminalId.Length - 4 : 0;
                var mid = new string('*', len) + response.MerchantId.Substring(len);
                var tid = new string('*', leng) + response.TerminalId.Substring(leng);

                final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("MID: ", mid, width) });
                final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TID: ", tid, width) });
                return final;
            }

            // Merchant copies, and any type other than Customer, print both ids unmasked.
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("MID: ", response.MerchantId, width) });
            final.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TID: ", response.TerminalId, width) });
            return final;
        }

        public Receipt CustomerOrMerchantCopy(Receipt final, ReceiptType type, int width)
        {
            // A ReceiptType other than Customer or Merchant gets no copy marker at all.
            if (type == ReceiptType.Customer)
            {
                final.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("**CARDHOLDER COPY**", width) });
            }

            if (type == ReceiptType.Merchant)
            {
                final.Lines.Add(new ReceiptLine { Line = ReceiptService.CenterLine("**MERCHANT COPY**", width) });
            }

            return final;
        }
    }
}
