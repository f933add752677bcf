/*
 * Parses a fixed-layout OCBC terminal reply into string fields and turns them into either the
 * domain transaction response or a settlement receipt. Construction splits the raw bytes by a
 * table of field lengths in SplitByteArray and decodes each field with GetParameter. For sales it
 * also reads a trailing tag-length-value block with GetAdditionalData. ToTransactionResponse then
 * runs the stored strings through the status, type, tender and verification mappers and builds
 * receipts with GetReceipt. ToReportResponse walks the raw report bytes kept by the settlement
 * constructor. Fields are assigned only in the constructors.
 */
namespace MelveDex.Plugin.NETSingapore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using MelveDex.Core;
    using MelveDex.Domain.EFT;
    using MelveDex.Plugin.NETSingapore.OCBC;
    using TransactionType = MelveDex.Domain.EFT.TransactionType;

    /// <summary>
    /// Each instance comes from one of two constructors, and any field the chosen constructor does
    /// not set stays null. ToTransactionResponse reads _additionalData and ToReportResponse reads
    /// _reportData, so each method needs the matching constructor.
    /// </summary>
    internal class OCBCResponse
    {
        private readonly string _transactionType;
        private readonly string _messageVersion;
        private readonly string _ECN;
        private readonly string _amount;
        private readonly string _responseCode;
        private readonly string _merchantID;
        private readonly string _terminalID;
        private readonly string _PAN;
        private readonly string _cardExpDate;
        private readonly string _approvalCode;
        private readonly string _cardLabel;
        private readonly string _RRN;
        private readonly string _timeStamp;
        private readonly string _batchNumber;
        private readonly string _cardType;
        private readonly string _cardholderName;
        private readonly string _signatureFlag;
        private readonly string _entryMode;
        private readonly string _terminalRefNumber;
        private readonly string _redemptionAmount;
        private readonly string _netAmount;
        /// <summary>
        /// Raw settlement bytes, set only for a ZReport. ToReportResponse reads them as a host
        /// count followed by fixed 42-byte host records.
        /// </summary>
        private readonly byte[] _reportData;
        /// <summary>
        /// Maps each two-character tag to its value, read from the trailing block. It stays null
        /// when the settlement constructor is used, and ToString guards against that.
        /// </summary>
        private readonly Dictionary<string, string> _additionalData;
        /// <summary>
        /// The request that produced this reply, used for currency and as the fallback tender type.
        /// It may be null, and both places that use it check for that.
        /// </summary>
        private readonly BaseRequest _baseRequest;

        internal OCBCResponse(byte[] byteResponse, BaseRequest baseRequest)
        {
            // Segments 0 to 2 are not read; named fields start at index 3, and segment 24 is
            // handed to GetAdditionalData as the tag block. SplitByteArray throws
            // ArgumentException if the reply is shorter than the sum of the lengths in the table.
            var parameters = SplitByteArray(byteResponse, OCBC.Constants.TransactionParameterLengths);
            _transactionType = GetParameter(parameters, 3);
            _messageVersion = GetParameter(parameters, 4);
            _ECN = GetParameter(parameters, 5);
            _amount = GetParameter(parameters, 6);
            _responseCode = GetParameter(parameters, 7);
            _merchantID = GetParameter(parameters, 8);
            _terminalID = GetParameter(parameters, 9);
            _PAN = GetParameter(parameters, 10);
            _cardExpDate = GetParameter(parameters, 11);
            _approvalCode = GetParameter(parameters, 12);
            _cardLabel = GetParameter(parameters, 13);
            _RRN = GetParameter(parameters, 14);
            _timeStamp = GetParameter(parameters, 15);
            _batchNumber = GetParameter(parameters, 16);
            _cardType = GetParameter(parameters, 17);
            _cardholderName = GetParameter(parameters, 18);
            _signatureFlag = GetParameter(parameters, 19);
            _entryMode = GetParameter(parameters, 20);
            _terminalRefNumber = GetParameter(parameters, 21);
            _redemptionAmount = GetParameter(parameters, 22);
            _netAmount = GetParameter(parameters, 23);
            _additionalData = GetAdditionalData(parameters, 24);
            _baseRequest = baseRequest;
        }

        internal OCBCResponse(byte[] byteResponse, ReceiptType receiptType)
        {
            // For any receipt type other than ZReport nothing is parsed and every field stays
            // null. ToReportResponse with XReport returns before reading any of them.
            if (receiptType == ReceiptType.ZReport)
            {
                // The settlement layout uses its own length table. Segments 6 to 8 are skipped,
                // and segment 10 is kept as raw bytes rather than trimmed text because
                // ToReportResponse reads it by byte offset.
                var parameters = SplitByteArray(byteResponse, OCBC.Constants.SettlementParameterLengths);
                _transactionType = GetParameter(parameters, 3);
                _messageVersion = GetParameter(parameters, 4);
                _timeStamp = GetParameter(parameters, 5);
                _responseCode = GetParameter(parameters, 9);
                _reportData = parameters[10].ToArray();
            }
        }

        internal TransactionResponse ToTransactionResponse(int receiptWidth)
        {
            var response = new TransactionResponse();
            // ECN becomes the transaction id and the terminal reference becomes the EFT id. The
            // timestamp string goes through FormattingHelper.GetDateTime.
            response.Ids.TransactionId = _ECN;
            response.Ids.EFTTransactionId = _terminalRefNumber;
            response.Ids.TransactionDateTime = FormattingHelper.GetDateTime(_timeStamp);
            response.Ids.BatchNumber = _batchNumber;
            response.Ids.AuthCode = _approvalCode;
            response.CardDetails.CardIssuerId = _cardType;
            response.CardDetails.CardIssuer = _cardLabel;
            response.CardDetails.CardExpiryDate = _cardExpDate;
            response.CardDetails.CardNumber = _PAN;
            // The amount string is converted by StringAmountToDecimal, the same helper the
            // settlement report uses.
            response.AmountBreakdown.TotalAmount = FormattingHelper.StringAmountToDecimal(_amount);
            if (_baseRequest != null)
            {
                // NETS does not contain currency, so just use what is in the request.
                response.AmountBreakdown.CurrencyCode = _baseRequest.AmountBreakdown.CurrencyCode;
            }

            // These mappers read only stored fields, so their order does not matter.
            // AuthorizationStatus must still be set before the status check below.
            response.AuthorizationStatus = GetAuthorizationStatus();
            response.TransactionType = GetTransactionType();
            response.TenderType = GetTenderType();
            response.VerificationMethod = GetVerificationMethod();

            // The "RT" tag, when present, is passed through as the EFT message; without it
            // EftMessage is left unset.
            if (_additionalData.TryGetValue("RT", out string message))
            {
                response.EftMessage = message;
            }

            // Only Approved ("00") or Declined (any code other than "00" or "TA") goes on to
            // receipts. "TA" maps to WaitingForInput and returns here without receipts or the Bank
            // entry.
            if (response.AuthorizationStatus != AuthorizationStatus.Approved
                && response.AuthorizationStatus != AuthorizationStatus.Declined)
            {
                return response;
            }

            // GetReceipt is called twice so that customer and merchant get separate Receipt
            // objects. Sharing one instance would leave both with type Merchant after the second
            // assignment.
            var receipt = GetReceipt(receiptWidth);
            response.CustomerReceipt = receipt;
            response.CustomerReceipt.ReceiptType = ReceiptType.Customer;
            response.MerchantReceipt = GetReceipt(receiptWidth);
            response.MerchantReceipt.ReceiptType = ReceiptType.Merchant;

            // The "Bank" entry is added only on the receipt path, not on the early return above.
            response.AdditionalData.Add(new AdditionalData { Key = "Bank", Value = "OCBC" });

            return response;
        }

        internal Receipt ToReportResponse(int receiptWidth, ReceiptType receiptType)
        {
            var receipt = new Receipt(receiptType);

            // XReport returns three fixed lines and never reads _reportData, which the settlement
            // constructor leaves null for XReport.
            if (receiptType == ReceiptType.XReport)
            {
                receipt.Lines.Add(new ReceiptLine() { Line = "OCBC PreSettlement Result: " });
                receipt.Lines.Add(new ReceiptLine() { Line = "Not available." });
                receipt.Lines.Add(new ReceiptLine());
                return receipt;
            }

            receipt.Lines.Add(new ReceiptLine { Line = "OCBC Settlement Result: " });
            receipt.Lines.Add(GetSettlementResultText());
            receipt.Lines.Add(new ReceiptLine());

            if (_responseCode == "NU")
            {
                // No report data if _responseCode == NU
                return receipt;
            }

            // Report layout: a 2-digit host count, then for each host a 2-digit host number, a
            // 9-character merchant name, a 1-character result, a 3-digit sales count, a
            // 12-character sales amount, a 3-digit refund count and a 12-character refund amount,
            // 42 bytes in all. Example: a count of "02" puts the records at offsets 2 and 44, and
            // reading ends at offset 86.
            var offset = 0;
            // If the count is not numeric, TryParse leaves hostCount at 0, so no host lines are
            // printed.
            int.TryParse(FormattingHelper.GetBytesAsString(_reportData, 0, 2), out var hostCount);
            offset += 2;

            while (hostCount > 0)
            {
                int.TryParse(FormattingHelper.GetBytesAsString(_reportData, offset, 2), out var hostNumber);
                offset += 2;

                // Padding is trimmed from the merchant name because it prefixes every line printed
                // for that host.
                var merchantName = FormattingHelper.GetBytesAsString(_reportData, offset, 9).Trim();
                offset += 9;

                var settlementResult = FormattingHelper.GetBytesAsString(_reportData, offset, 1);
                offset += 1;

                int.TryParse(FormattingHelper.GetBytesAsString(_reportData, offset, 3), out var salesCount);
                offset += 3;
                var salesAmount = FormattingHelper.StringAmountToDecimal(FormattingHelper.GetBytesAsString(_reportData, offset, 12));
                offset += 12;

                int.TryParse(FormattingHelper.GetBytesAsString(_reportData, offset, 3), out var refundCount);
                offset += 3;
                var refundAmount = FormattingHelper.StringAmountToDecimal(FormattingHelper.GetBytesAsString(_reportData, offset, 12));
                offset += 12;

                // Only result "0" counts as success. Any other character prints a single FAILED
                // line, and the offset has already moved past the whole record either way.
                if (settlementResult == "0")
                {
                    // Settlement OK.
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine($"{merchantName} Sale count:", salesCount.ToString(), receiptWidth) });
                    // "F" formats as fixed-point with the current culture's default number of
                    // decimal digits.
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine($"{merchantName} Sale amount:", salesAmount.ToString("F"), receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine($"{merchantName} Refund count:", refundCount.ToString(), receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine($"{merchantName} Refund amount:", refundAmount.ToString("F"), receiptWidth) });
                }
                else
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = $"{merchantName} Settlement FAILED" });
                }

                // Next number of hosts
                hostCount--;
            }

            receipt.Lines.Add(new ReceiptLine());
            return receipt;
        }

        /// <summary>
        /// Builds a new receipt on each call, with thirteen label and value lines aligned to
        /// receiptWidth; the caller sets ReceiptType. A missing "AL" or "TR" tag leaves appId or
        /// tvr null, and that null goes to AlignLine unchanged.
        /// </summary>
        private Receipt GetReceipt(int receiptWidth)
        {
            var receipt = new Receipt();

            _additionalData.TryGetValue("AL", out var appId);
            _additionalData.TryGetValue("TR", out var tvr);

            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Approval Code:", _approvalCode, receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("App ID:", appId, receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Batch Number:", _batchNumber, receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("CAN Number:", _PAN, receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Invoice Number:", _terminalRefNumber, receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Merchant ID:", _merchantID, receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("RRN:", _RRN, receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _terminalID, receiptWidth) });
            // The first six characters of the timestamp are printed as the date and the next six
            // as the time. A timestamp shorter than 12 characters makes Substring throw
            // ArgumentOutOfRangeException, which nothing here catches.
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Date:", _timeStamp.Substring(0, 6), receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Time:", _timeStamp.Substring(6, 6), receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("TVR(EMV):", tvr, receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Entry type:", GetEntryTypeString(), receiptWidth) });
            receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Issuer Name:", _cardLabel, receiptWidth) });

            return receipt;
        }

        /// <summary>
        /// "NU" also triggers the early return in ToReportResponse, after this line has been added.
        /// </summary>
        private ReceiptLine GetSettlementResultText()
        {
            switch (_responseCode)
            {
                case "00":
                    return new ReceiptLine { Line = "Settlement Complete" };
                case "NU":
                    return new ReceiptLine { Line = "No settlement. All batches empty." };
                case "ER":
                    return new ReceiptLine { Line = "One or more host settlement failed." };
                default:
                    return new ReceiptLine { Line = "Unknown result." };
            }
        }

        /// <summary>
        /// Any mode not listed, including the "03" that GetTenderType treats as QR, prints as
        /// "unknown".
        /// </summary>
        private string GetEntryTypeString()
        {
            switch (_entryMode)
            {
                case "02":
                case "80":
                    return "mag stripe";
                case "07":
                case "91":
                    return "contactless transaction";
                case "01":
                    return "manual entry";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Only a signature flag of exactly "1" counts as signed. Modes not listed, including an
        /// empty one, fall back to Signature or OnlinePIN. Example: entry mode "05" with flag "0"
        /// gives OnlinePIN, and mode "80" with flag "1" gives MagneticStripeAndSignature.
        /// </summary>
        private EFTVerificationMethod GetVerificationMethod()
        {
            var isSigned = _signatureFlag == "1";
            switch (_entryMode)
            {
                case "02":
                case "80":
                case "91":
                    {
                        return isSigned
                            ? EFTVerificationMethod.MagneticStripeAndSignature
                            : EFTVerificationMethod.MagneticStripe;
                    }
                case "07":
                    return EFTVerificationMethod.CTL;
                case "01":
                    return EFTVerificationMethod.CNP;
                default:
                    {
                        return isSigned
                            ? EFTVerificationMethod.Signature
                            : EFTVerificationMethod.OnlinePIN;
                    }
            }
        }

        /// <summary>
        /// Any code other than "00" or "TA", including an empty one, counts as Declined.
        /// </summary>
        private AuthorizationStatus GetAuthorizationStatus()
        {
            switch (_responseCode)
            {
                case "00":
                    return AuthorizationStatus.Approved;
                case "TA":
                    return AuthorizationStatus.WaitingForInput;
                default:
                    return AuthorizationStatus.Declined;
            }
        }

        /// <summary>
        /// "0" and "1" both map to Purchase; GetTenderType also uses "1" to force Credit.
        /// </summary>
        private TransactionType GetTransactionType()
        {
            switch (_transactionType)
            {
                case "0":
                case "1":
                    return TransactionType.Purchase;
                case "5":
                    return TransactionType.Refund;
                case "4":
                    return TransactionType.Void;
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Checks run in order, so transaction type "1" wins over entry mode "03". Example: type
        /// "1" with mode "03" gives Credit, and type "0" with mode "03" gives QR.
        /// </summary>
        private TenderType GetTenderType()
        {
            // Transaction type 1 is explicit credit card sale
            if (_transactionType == "1")
            {
                return TenderType.Credit;
            }

            if (_entryMode == "03")
            {
                return TenderType.QR;
            }

            // Otherwise we use what is sent in the request
            return _baseRequest?.TenderType ?? TenderType.Unknown;
        }

        /// <summary>
        /// Skips the first 5 bytes, then repeatedly reads a 2-character tag, a 3-digit ASCII length
        /// and that many value bytes. Example: "RT005HELLO" yields RT = HELLO and moves the
        /// position forward by 10. int.Parse throws on a non-digit length, and a repeated tag makes
        /// Dictionary.Add throw ArgumentException. The loop stops once the position reaches the end
        /// of the segment.
        /// </summary>
        private static Dictionary<string, string> GetAdditionalData(ArraySegment<byte>[] parameters, int additionalDataIndex)
        {
            var byteResponse = parameters[additionalDataIndex].ToArray();
            int position = 5;
            Dictionary<string, string> data = new Dictionary<string, string>();
            while (position < byteResponse.Length)
            {
                string tag = FormattingHelper.GetBytesAsString(byteResponse, position, 2);
                position += 2;
                byte[] length = FormattingHelper.GetBytes(byteResponse, position, 3);
                int intLength = int.Parse(Encoding.ASCII.GetString(length));
                position += 3;
                string value = FormattingHelper.GetBytesAsString(byteResponse, position, intLength);
                data.Add(tag, value);
                position += intLength;
            }

            return data;
        }

        /// <summary>
        /// An empty segment gives an empty string. Otherwise the bytes are decoded as ASCII,
        /// surrounding whitespace is trimmed and every NUL character is removed.
        /// </summary>
        private static string GetParameter(ArraySegment<byte>[] byteResponse, int index)
        {
            var bytes = byteResponse[index].ToArray();
            if (bytes.Length == 0)
            {
                return string.Empty;
            }

            return Encoding.ASCII.GetString(bytes).Trim().Replace("\0", string.Empty);
        }

        /// <summary>
        /// The result has one more slot than the length table; the extra slot takes whatever
        /// follows the fixed fields. Example: with lengths {1,2,3} and a 10-byte reply, the
        /// segments are 0..0, 1..2 and 3..5, and the remainder starts at 6. Its length is 10−6−1 =
        /// 3, or 2 if byte 8 is ETX.
        /// </summary>
        private static ArraySegment<byte>[] SplitByteArray(byte[] byteArray, int[] parameterLengths)
        {
            var byteParameters = new ArraySegment<byte>[parameterLengths.Length + 1];

            var startIndex = 0;
            for (var parameterIndex = 0; parameterIndex < parameterLengths.Length; parameterIndex++)
            {
                var length = parameterLengths[parameterIndex];
                byteParameters[parameterIndex] = new ArraySegment<byte>(byteArray, startIndex, length);
                startIndex += length;
            }

            // Get the last part of the response which might contain print data or additional data
            var additionalDataLength = byteArray.Length - startIndex - 1; // Remove end message
            // Remove the last ETX if it is there
            if (byteArray[byteArray.Length - 2] == ControlCharacter.ETX)
            {
                additionalDataLength -= 1;
            }

            // When nothing is left after the fixed fields, the last slot stays as a default
            // ArraySegment with no backing array rather than an empty segment.
            if (additionalDataLength > 0)
            {
                byteParameters[parameterLengths.Length] = new ArraySegment<byte>(byteArray, startIndex, additionalDataLength);
            }

            return byteParameters;
        }

        /// <summary>
        /// Entries of _additionalData print in KeyValuePair form and are joined by commas; a null
        /// dictionary prints as nothing. _baseRequest and _reportData are not included.
        /// </summary>
        public override string ToString()
        {
            return "[OCBCResponse: TransactionType=" + _transactionType + "; MessageVersion=" + _messageVersion + "; ECN=" + _ECN + "; Amount=" + _amount + "; ResponseCode=" + _responseCode + "; MerchantID=" + _merchantID + "; TerminalID=" + _terminalID + "; PAN=" + _PAN + "; CardExpDate=" + _cardExpDate + "; ApprovalCode=" + _approvalCode + "; CardLabel=" + _cardLabel + "; RRN=" + _RRN + "; TimeStamp=" + _timeStamp + "; BatchNumber=" + _batchNumber + "; CardType=" + _cardType + "; CardholderName=" + _cardholderName + "; SignatureFlag=" + _signatureFlag + "; EntryMode=" + _entryMode + "; TerminalRefNumber=" + _terminalRefNumber + "; RedemptionAmount=" + _redemptionAmount + "; NetAmount=" + _netAmount + "; AdditionalData=" + String.Join(",", _additionalData ?? new Dictionary<string, string>()) + "]";
        }
    }
}
