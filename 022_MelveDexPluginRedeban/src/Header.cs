/*
 * Represents the 17-byte header, all digits in ASCII form. Bytes 0–9 are a fixed transport prefix,
 * then a version byte, a one-digit request/response indicator at index 11, a two-digit transaction
 * code at 12–13, a two-digit response code at 14–15 and a final byte. One constructor builds a
 * header for sending; the other decodes a received one at the same offsets.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.Redeban
{
    internal class Header
    {
        internal byte[] headerValue;
        internal RequestResponseIndicator responseIndicator { get; set; }
        internal TransactionCode transactionCode { get; set; }
        internal short responseCode { get; set; }

        internal byte[] getFieldByteList()
        {
            return headerValue;
        }

        /// <summary>
        /// Bytes 10 and 16 get ASCII '1' and '0', the same values as MessageParam.version and
        /// MessageParam.indicator.
        /// </summary>
        internal Header(RequestResponseIndicator requestResponseIndicator, TransactionCode transCode, PluginLogger logger)
        {
            headerValue = new byte[17];
            MessageParam.transportationHeader.CopyTo(headerValue, 0);
            headerValue[10] = 49;
            responseIndicator = requestResponseIndicator;
            ByteHandler.AddShortToByteArray((short)responseIndicator, ref headerValue, 1, "3", 11);
            transactionCode = transCode;
            ByteHandler.AddShortToByteArray(TransactionCodeConverter.ToShort(transCode, logger), ref headerValue, 2, "3", 12);
            responseCode = 0;
            ByteHandler.AddShortToByteArray(0, ref headerValue, 2, "3", 14);
            headerValue[16] = 48;
        }

        /// <summary>
        /// Digits are read by low nibble, so 0x30 0x32 at 12–13 decode to 2, TransactionCode.Void.
        /// Unknown codes throw from TransactionCodeConverter.
        /// </summary>
        internal Header(byte[] headerValue, PluginLogger logger)
        {
            this.headerValue = headerValue;
            responseIndicator = (RequestResponseIndicator)ByteHandler.DecodeByteArrayToShort(ByteHandler.SubByteArray(headerValue, 11, 1), logger);
            transactionCode = TransactionCodeConverter.ToTransactionCode(ByteHandler.DecodeByteArrayToShort(ByteHandler.SubByteArray(headerValue, 12, 2), logger), logger);
            responseCode = ByteHandler.DecodeByteArrayToShort(ByteHandler.SubByteArray(headerValue, 14, 2), logger);
        }

        /// <summary>
        /// Code 99 maps to UnifiedFlowInit. headerValue becomes null, so getFieldByteList returns
        /// null afterwards.
        /// </summary>
        internal void Clear(PluginLogger logger)
        {
            headerValue = null;
            responseIndicator = RequestResponseIndicator.MessageRequest;
            transactionCode = TransactionCodeConverter.ToTransactionCode(99, logger);
            responseCode = 0;
        }
    }
}
