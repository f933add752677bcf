/*
 * Holds fixed-size byte buffers and a receipt builder with 15000 capacity that the SDK wrapper
 * passes to the native transaction and repeat calls as out parameters, then turns into a
 * TransactionResult. Each buffer is decoded as UTF-8 with trailing NUL bytes trimmed, so unwritten
 * space disappears; the amount buffer also goes through FixAmount to gain a decimal point. The
 * native call is what fills the buffers, so ConvertToTransactionResult and ToString only give
 * useful values after it.
 */
using System;
using System.Text;
using MelveDex.Domain;

namespace MelveDex.Plugin.Alreza.Contracts
{
    internal class MadaApiRequest
    {
        public string RequestString { get; set; }
        public byte[] PanNumber { get; set; } = new byte[23];
        public byte[] TransactionAmount { get; set; } = new byte[13];
        public byte[] StanNumber { get; set; } = new byte[7];
        public byte[] TransactionDateTime { get; set; } = new byte[13];
        public byte[] ExpirationDate { get; set; } = new byte[5];
        public byte[] TransactionRrn { get; set; } = new byte[13];
        public byte[] AuthCode { get; set; } = new byte[7];
        public byte[] ResponseCode { get; set; } = new byte[4];
        public byte[] TerminalId { get; set; } = new byte[17];
        public byte[] SchemeId { get; set; } = new byte[3];
        public byte[] MerchantId { get; set; } = new byte[16];
        public byte[] AdditionalAmount { get; set; } = new byte[13];
        public byte[] EcrReferenceNumber { get; set; } = new byte[17];
        public byte[] Version { get; set; } = new byte[10];
        public StringBuilder OutputResponse { get; set; } = new StringBuilder(15000);

        /// <summary>
        /// The cast keeps only the low byte of the length, so a 300-character request string
        /// reports 44.
        /// </summary>
        public byte[] InputBufferStringLength => new byte[] { (byte)RequestString.Length };
        /// <summary>
        /// Read before the native call, the builder is still empty, so this yields a single zero
        /// byte.
        /// </summary>
        public byte[] OutputResponseLength => new byte[] { (byte)OutputResponse.Length };

        public MadaApiRequest(string requestString)
        {
            RequestString = requestString;
        }

        /// <summary>
        /// Copies the decoded buffers into a new TransactionResult. StanNumber, TerminalId,
        /// MerchantId, AdditionalAmount and Version are not copied, and HtmlReceiptForCustomer
        /// takes the whole receipt text.
        /// </summary>
        public TransactionResult ConvertToTransactionResult()
        {
            var fixedAmount = FixAmount();
            
            var result = new TransactionResult();

            result.CardExpiryDate = Encoding.UTF8.GetString(ExpirationDate).TrimEnd('\0');
            result.CardNameEnglish = Encoding.UTF8.GetString(SchemeId).TrimEnd('\0');
            result.EcrReferenceNumber = Encoding.UTF8.GetString(EcrReferenceNumber).TrimEnd('\0');
            result.HtmlReceiptForCustomer = OutputResponse.ToString();
            result.PrimaryAccountNumber = Encoding.UTF8.GetString(PanNumber).TrimEnd('\0');
            result.RetrievalReferenceNumber = Encoding.UTF8.GetString(TransactionRrn).TrimEnd('\0');
            result.TransactionAmount = fixedAmount;
            result.TransactionAuthCode = Encoding.UTF8.GetString(AuthCode).TrimEnd('\0');
            result.TransactionResponse = Encoding.UTF8.GetString(ResponseCode).TrimEnd('\0');
            result.TransactionDateTime = Encoding.UTF8.GetString(TransactionDateTime).TrimEnd('\0');
            
            return result;
        }

        /// <summary>
        /// Used for TRACE logging. Unlike ConvertToTransactionResult, it shows the amount with
        /// leading zeros trimmed but no decimal point, so "000000001250" prints as 1250.
        /// </summary>
        public override string ToString()
        {
            return $@"[MadaApiRequest:
                        CardExpiryDate = {Encoding.UTF8.GetString(ExpirationDate).TrimEnd('\0')},
                        CardNameEnglish = {Encoding.UTF8.GetString(SchemeId).TrimEnd('\0')},
                        EcrReferenceNumber = {Encoding.UTF8.GetString(EcrReferenceNumber).TrimEnd('\0')},
                        HtmlReceiptForCustomer = {OutputResponse},
                        PrimaryAccountNumber = {Encoding.UTF8.GetString(PanNumber).TrimEnd('\0')},
                        RetrievalReferenceNumber = {Encoding.UTF8.GetString(TransactionRrn).TrimEnd('\0')},
                        TransactionAmount = {Encoding.UTF8.GetString(TransactionAmount).TrimStart('0').TrimEnd('\0')},
                        TransactionAuthCode = {Encoding.UTF8.GetString(AuthCode).TrimEnd('\0')},
                        TransactionResponse = {Encoding.UTF8.GetString(ResponseCode).TrimEnd('\0')},
                        TransactionDateTime = {Encoding.UTF8.GetString(TransactionDateTime).TrimEnd('\0')}]";
        }

        /// <summary>
        /// Turns the 12-digit amount in minor units into a decimal string. For example,
        /// "000000001250" becomes "12.50" and "000000000005" becomes "0.05". An all-zero amount
        /// becomes "0.00".
        /// </summary>
        private string FixAmount()
        {
            // Leading zeros are trimmed before trailing NULs. A buffer that was never written is
            // all NULs, so nothing is left after trimming and the result is "0.00".
            string numericAmount = Encoding.UTF8.GetString(TransactionAmount).TrimStart('0').TrimEnd('\0');
            
            // Covers zero, one and two remaining digits, so "45" becomes "0.45".
            if (numericAmount.Length <= 2)
            {
                // Left-padding restores the trimmed zeros: "5" becomes "0.05". The two-digit "05"
                // never arrives here, because leading zeros are trimmed first.
                return "0." + numericAmount.PadLeft(2, '0');
            }
            
            // For "1250", the last two digits "50" are the fraction and "12" is the whole part,
            // giving "12.50".
            string decimalPart = numericAmount.Substring(numericAmount.Length - 2, 2);

            return numericAmount.Substring(0, numericAmount.Length - 2) + "." + decimalPart;
        }
        
    }
}
