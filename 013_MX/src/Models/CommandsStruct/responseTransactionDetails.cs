/*
 * Holds the card transaction details nested in a response as a TRANSACTION_DETAILS element, mostly
 * strings kept as received. GetInvoiceID pulls an invoice number out of Addendum1Settl by finding
 * a length-prefixed B2 tag. CreateFromXml fills the same fields instead from report text parsed as
 * GetTransResponse: it copies the first record, multiplies amounts by 100 and zero-pads them to 12
 * digits, splits STAN into file, terminal and sequence numbers, and empties Addendum1Settl, so
 * GetInvoiceID returns an empty string after it.
 */
using MX.Commands;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [XmlRoot("TRANSACTION_DETAILS")]
    public class responseTransactionDetails
    {
        /// <summary>
        /// Public fields and, from GC_TRACK on, auto-properties; XmlSerializer maps both the same
        /// way.
        /// </summary>
        [XmlElement("PROCESSOR_ERROR")]
        public string PROCESSOR_ERROR;
        [XmlElement("MASKED_PAN")]
        public string MASKED_PAN;
        [XmlElement("FULL_PAN")]
        public string FULL_PAN;
        [XmlElement("CARD_EXPIRY")]
        public string CARD_EXPIRY;
        [XmlElement("MAIN_CLUB")]
        public string MAIN_CLUB;
        [XmlElement("CREDIT_TERMS")]
        public string CREDIT_TERMS;
        [XmlElement("TRANSACTION_AMOUNT")]
        public string TRANSACTION_AMOUNT;
        [XmlElement("CASH_AMOUNT")]
        public string CASH_AMOUNT;
        [XmlElement("ORIGINAL_CURRENCY")]
        public string ORIGINAL_CURRENCY;
        [XmlElement("CONVERTED_AMOUNT")]
        public string CONVERTED_AMOUNT;
        [XmlElement("CONVERSION_PROVIDER")]
        public string CONVERSION_PROVIDER;
        [XmlElement("CONVERTED_CURRENCY")]
        public string CONVERTED_CURRENCY;
        [XmlElement("CONVERTED_RATE")]
        public string CONVERTED_RATE;
        [XmlElement("ACQUIRER_AUTH_TYPE")]
        public string ACQUIRER_AUTH_TYPE;
        [XmlElement("AQUIRER_AUTH_NUM")]
        public string AQUIRER_AUTH_NUM;
        [XmlElement("ISSUER_AUTH_TYPE")]
        public string ISSUER_AUTH_TYPE;
        [XmlElement("ISSUER_AUTH_NUM")]
        public string ISSUER_AUTH_NUM;
        [XmlElement("CARD_NAME")]
        public string CARD_NAME;
        [XmlElement("TRAN_TIME_STAMP")]
        public string TRAN_TIME_STAMP;
        [XmlElement("ACQUIRER_ID")]
        public string ACQUIRER_ID;
        [XmlElement("ID_CHECK_RESP")]
        public string ID_CHECK_RESP;
        [XmlElement("CVV_CHECK_RESP")]
        public string CVV_CHECK_RESP; // תגובה על בדיקת CVV
        [XmlElement("AVS_CHECK_RES")]
        public string AVS_CHECK_RES;  // תגובה על בדיקת AVS
        [XmlElement("PRINT_RECEIPT")]
        public string PRINT_RECEIPT;
        [XmlElement("PRINT_BALANCE")]
        public string PRINT_BALANCE;
        [XmlElement("BALANCE")]
        public string BALANCE;
        [XmlElement("PRINT_ADDENDUM")]
        public string PRINT_ADDENDUM;
        [XmlElement("Addendum1")]
        public string Addendum1;
        /// <summary>
        /// Searched by GetInvoiceID for a B2 tag; CreateFromXml resets it to empty.
        /// </summary>
        [XmlElement("Addendum1Settl")]
        public string Addendum1Settl;
        [XmlElement("Addendum2")]
        public string Addendum2;
        [XmlElement("Addendum2Settle")]
        public string Addendum2Settle;
        [XmlElement("VERIFIED_METHOD")]
        public string VERIFIED_METHOD;
        [XmlElement("TELTOABILITY")]
        public string TELTOABILITY;
        [XmlElement("ASH_ERROR_CODES")]
        public string ASH_ERROR_CODES;
        [XmlElement("TERMINAL_NAME")]
        public string TERMINAL_NAME;
        [XmlElement("ASHRAIT_VERSION")]
        public string ASHRAIT_VERSION;
        [XmlElement("APP_VERSION")]
        public string APP_VERSION;
        /// <summary>
        /// FileNo, TermNo and TermSeq are filled by CreateFromXml from the digits of STAN; see the
        /// split there.
        /// </summary>
        [XmlElement("FileNo")]
        public string FileNo;
        [XmlElement("TermNo")]
        public string TermNo;
        [XmlElement("TermSeq")]
        public string TermSeq;
        [XmlElement("RRN")]
        public string RRN;
        [XmlElement("ATC")]
        public string ATC;
        [XmlElement("PAN_SEQ")]
        public string PAN_SEQ;
        [XmlElement("TSI")]
        public string TSI;
        [XmlElement("ARC")]
        public string ARC;
        [XmlElement("TVR")]
        public string TVR;
        [XmlElement("AID")]
        public string AID;
        [XmlElement("RECEIPT_ARR")]
        public RECEIPT_ARR RECEIPT_ARR;
        [XmlElement("TRANS_ID")]
        public string TRANS_ID;
        [XmlElement("PROCESSOR_ERROR_TEXT")]
        public string PROCESSOR_ERROR_TEXT;
        [XmlElement("AGGREGATED_CODE_PAYMENT")]
        public string AGGREGATED_CODE_PAYMENT;
        [XmlElement("CREDIT_CARD_COMPANY_NUMBER")]
        public string CREDIT_CARD_COMPANY_NUMBER;
        [XmlElement("TRAN_TYPE")]
        public string TRAN_TYPE;
        [XmlElement("DEFER_MONTHES")]
        public string DEFER_MONTHES;
        [XmlElement("PAYMENTS_NUMBER")]
        public string PAYMENTS_NUMBER;
        [XmlElement("FIRST_PAYMENT_AMOUNT")]
        public string FIRST_PAYMENT_AMOUNT;
        [XmlElement("NEXT_PAYMENT_AMOUNT")]
        public string NEXT_PAYMENT_AMOUNT;
        [XmlElement("INDEX_PAYMENTS")]
        public string INDEX_PAYMENTS;
        [XmlElement("FAILED_TO_REACH_GW")]
        public string FAILED_TO_REACH_GW;
        [XmlElement("PARAMETER_DOWNLOAD_STATUS")]
        public string PARAMETER_DOWNLOAD_STATUS;
        [XmlElement("HASHED_PAN")]
        public string HASHED_PAN;
        [XmlElement("SIGNATURE_REQUIRED")]
        public string SIGNATURE_REQUIRED;
        [XmlElement("LOYALTY_CODE")]
        public string LOYALTY_CODE;
        [XmlElement("PL_CARD_TYPE")]
        public string PL_CARD_TYPE;
        [XmlElement("Z_DATA")]
        public string Z_DATA;
        [XmlElement(ElementName = "GC_TRACK")]
        public string GC_TRACK { get; set; }
        [XmlElement(ElementName = "SHVA_TERMINAL_ID")]
        public string SHVA_TERMINAL_ID { get; set; }
        [XmlElement(ElementName = "SHVA_TERM_ID")]
        public string SHVA_TERM_ID { get; set; }
        [XmlElement(ElementName = "TERMINAL_ID")]
        public string TERMINAL_ID { get; set; }
        [XmlElement(ElementName = "TERMS_REGULAR")]
        public string TERMS_REGULAR { get; set; }
        [XmlElement(ElementName = "TERMS_SPECIAL")]
        public string TERMS_SPECIAL { get; set; }
        [XmlElement(ElementName = "TERMS_IMMEDIATE")]
        public string TERMS_IMMEDIATE { get; set; }
        [XmlElement(ElementName = "TERMS_CREDIT")]
        public string TERMS_CREDIT { get; set; }
        [XmlElement(ElementName = "TERMS_INSTALLMENTS")]
        public string TERMS_INSTALLMENTS { get; set; }
        [XmlElement(ElementName = "TERMS_DEFER")]
        public string TERMS_DEFER { get; set; }
        [XmlElement(ElementName = "MAX_PAYMENTS")]
        public string MAX_PAYMENTS { get; set; }
        [XmlElement(ElementName = "MIN_PAYMENTS")]
        public string MIN_PAYMENTS { get; set; }
        [XmlElement(ElementName = "CREDIT_MAX_PAYMENTS")]
        public string CREDIT_MAX_PAYMENTS { get; set; }
        [XmlElement(ElementName = "CREDIT_MIN_PAYMENTS")]
        public string CREDIT_MIN_PAYMENTS { get; set; }
        [XmlElement(ElementName = "CARD_TOKEN")]
        public string CARD_TOKEN { get; set; }
        [XmlElement("UID")]
        public string UID { get; set; }
        [XmlElement(ElementName = "OPERATION")]
        public string OPERATION { get; set; }
        [XmlElement("MTI")]
        public string MTI { get; set; }
        [XmlElement(ElementName = "BRAND")]
        public string BRAND { get; set; }
        [XmlElement(ElementName = "ISSUER")]
        public string ISSUER { get; set; }
        [XmlElement(ElementName = "AQUIRER")]
        public string AQUIRER { get; set; }
        [XmlElement(ElementName = "SPECIAL_CARD_TYPE")]
        public string SPECIAL_CARD_TYPE { get; set; }
        [XmlElement(ElementName = "ENTRY_MODE")]
        public string ENTRY_MODE { get; set; }
        /// <summary>
        /// Unlike the string members this is a decimal, so an element absent from the XML leaves it
        /// 0.
        /// </summary>
        [XmlElement("ROUTING_CODE")]
        public decimal Routing_code { get; set; }


        /// <summary>
        /// Reads a tag of the form B2, four length digits, then the value: for Addendum1Settl
        /// XXB20005ABCDEFG, B2 is at index 2, 0005 gives length 5, and the value starts at index 8,
        /// yielding ABCDE.
        /// </summary>
        public string GetInvoiceID()
        {
            string invoiceID = "";
            int indexLocation = 0;
            int invoiceIDLen = 0;
            try
            {
                // Only the first B2 occurrence is used; a null Addendum1Settl throws here and is
                // caught, returning an empty string.
                indexLocation = Addendum1Settl.IndexOf("B2");
                if (indexLocation >= 0)
                    Int32.TryParse(Addendum1Settl.Substring(indexLocation + 2, 4), out invoiceIDLen);
                if (invoiceIDLen > 0)
                {
                    // Clamps to the characters actually present, so a declared length longer than
                    // the rest of the string returns a shorter value; with 0005 and only ABC left,
                    // ABC comes back.
                    int len = Math.Min(Addendum1Settl.Length - (indexLocation + 6), invoiceIDLen);
                    if (len > 0)
                        invoiceID = Addendum1Settl.Substring(indexLocation + 6, len);
                }
            }
            catch
            {

            }
            return invoiceID;
        }
        /// <summary>
        /// Only the first record of the parsed report is copied; when parsing yields null or no
        /// records, no field is changed.
        /// </summary>
        internal void CreateFromXml(string gW_RESP)
        {
            // Xml2Class is given the raw text; the null checks below cover a missing result, a
            // missing records list or an empty one.
            var r = CommonInfra.Xml2Class<MX.Models.ApgReports.GetTransResponse>.CreateFromXml(gW_RESP);
            if (r != null && r.RECORDS != null && r.RECORDS.RECORD != null && r.RECORDS.RECORD.Count > 0)
            {
                decimal amount;
                this.MASKED_PAN = r.RECORDS.RECORD[0].ACCT_NUM;
                // Amounts are multiplied by 100 and formatted to 12 digits, so 12.50 becomes
                // 000000001250; text that fails to parse gives 0 and so 000000000000.
                decimal.TryParse(r.RECORDS.RECORD[0].TRANS_AMOUNT, out amount);
                this.TRANSACTION_AMOUNT = (amount * 100).ToString("000000000000");
                this.ORIGINAL_CURRENCY = r.RECORDS.RECORD[0].CURRENCY_CODE;
                this.CREDIT_TERMS = r.RECORDS.RECORD[0].CREDIT_TERMS;

                // TRAN_TYPE is taken from ABS_TRAN_TYPE and ENTRY_MODE below from PRV_DATA_S_40 as
                // raw strings, without any mapping.
                this.TRAN_TYPE = r.RECORDS.RECORD[0].ABS_TRAN_TYPE;

                this.TRANS_ID = r.RECORDS.RECORD[0].TRANS_ID;
                this.BRAND = r.RECORDS.RECORD[0].CARD_BRAND;
                this.ISSUER = r.RECORDS.RECORD[0].PROCESSOR_ISSUER;
                this.ACQUIRER_ID = r.RECORDS.RECORD[0].PROCESSOR_ACQUIRER_ID;
                this.CARD_NAME = r.RECORDS.RECORD[0].PAYMENT_MEDIA;
                this.TRAN_TIME_STAMP = r.RECORDS.RECORD[0].TRANS_DATETIME;
                this.ENTRY_MODE = r.RECORDS.RECORD[0].PRV_DATA_S_40;
                // Copied as text even when empty, replacing any earlier value.
                this.PAYMENTS_NUMBER = r.RECORDS.RECORD[0].INSTALLMENT_COUNT;
                // The installment amounts are overwritten only when present, unlike
                // TRANSACTION_AMOUNT above, which is written even from empty text.
                if (!string.IsNullOrWhiteSpace(r.RECORDS.RECORD[0].PAYMENT_FIRST_AMT))
                {
                    decimal.TryParse(r.RECORDS.RECORD[0].PAYMENT_FIRST_AMT, out amount);
                    this.FIRST_PAYMENT_AMOUNT = (amount * 100).ToString("000000000000");
                }
                if (!string.IsNullOrWhiteSpace(r.RECORDS.RECORD[0].PAYMENT_NOT_FIRST_AMT))
                {
                    decimal.TryParse(r.RECORDS.RECORD[0].PAYMENT_NOT_FIRST_AMT, out amount);
                    this.NEXT_PAYMENT_AMOUNT = (amount * 100).ToString("000000000000");
                }
                this.ISSUER_AUTH_TYPE = r.RECORDS.RECORD[0].ISSUER_AUTH_RESULT;
                this.ACQUIRER_AUTH_TYPE = r.RECORDS.RECORD[0].ACQ_AUTH_RESULT;

                // AUTH_CODE goes to AQUIRER_AUTH_NUM when the acquirer result is set and not 0,
                // otherwise to ISSUER_AUTH_NUM; the other of the two keeps its previous value.
                if (this.ACQUIRER_AUTH_TYPE != "0" && !string.IsNullOrWhiteSpace(this.ACQUIRER_AUTH_TYPE))
                    this.AQUIRER_AUTH_NUM = r.RECORDS.RECORD[0].AUTH_CODE;
                else
                    this.ISSUER_AUTH_NUM = r.RECORDS.RECORD[0].AUTH_CODE;

                // STAN is split by decimal position: 1234567 gives FileNo 12, TermNo 34 and
                // TermSeq 567; unparsable text yields 0, so 00, 00 and 000, and values above seven
                // digits widen FileNo.
                if (!string.IsNullOrWhiteSpace(r.STAN))
                {
                    int nssi = 0;
                    int.TryParse(r.STAN, out nssi);
                    this.FileNo = (nssi / 100000).ToString("00");
                    this.TermNo = ((nssi / 1000) % 100).ToString("00");
                    this.TermSeq = (nssi % 1000).ToString("000");
                }
                // Emptied rather than taken from the report, which leaves GetInvoiceID nothing to
                // find.
                this.Addendum1Settl = string.Empty;
                // PROCESSOR_TRANS_ID is copied to UID only when non-blank; otherwise any earlier
                // UID is kept.
                if (!string.IsNullOrWhiteSpace(r.SEARCH_FIELDS.PROCESSOR_TRANS_ID))
                    this.UID = r.SEARCH_FIELDS.PROCESSOR_TRANS_ID;
            }


        }
    }
}
