/*
 * Models a terminal reply parsed from a RESPONSE element. CreateFromXml deserializes the text and
 * falls back to an empty Response carrying the exception text on failure. It then derives the
 * XmlIgnore members: a Bitmap from a base64 signature on completed DEVICE signature events,
 * IsSuccess from AGGREGATED_CODE, IsFinal from EVENT and ResultCode from RESULT_CODE. ToXml writes
 * the object back without namespaces or declaration, and ToString gives a one-line summary.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct
{
    [XmlRoot("RESPONSE")]
    public class Response
    {
        /// <summary>
        /// Query text data.
        /// </summary>
        [XmlIgnore]
        public string RowData { get;internal set; }


        [XmlElement(ElementName = "FUNCTION_GROUP")]
        public string FUNCTION_GROUP { get; set; }
        [XmlElement(ElementName = "COMMAND")]
        public string COMMAND { get; set; }
        [XmlElement(ElementName = "SESSION_ID")]
        public string SESSION_ID { get; set; }
        [XmlElement(ElementName = "TRAINING_MODE")]
        public string TRAINING_MODE { get; set; }
        [XmlElement(ElementName = "EVENT")]
        public string EVENT { get; set; }

        /// <summary>
        /// Is Event Complete.
        /// </summary>
        [XmlIgnore]
        public bool IsFinal { get;internal set; }

        /// <summary>
        /// Not assigned by CreateFromXml, so it stays false after parsing.
        /// </summary>
        [XmlIgnore]
        public bool IsCancelSucceed { get; internal set; }

        [XmlElement(ElementName = "EVENT_TIME")]
        public string EVENT_TIME { get; set; }
        [XmlElement(ElementName = "MAC")]
        public string MAC { get; set; }
        [XmlElement(ElementName = "MAC_KEY")]
        public string MAC_KEY { get; set; }
        /// <summary>
        /// Is MAC needed for this command.
        /// </summary>
        [XmlIgnore]
        internal bool IsNeedMAC
        {
            get
            {
                // Same rule as Transaction.IsNeedMAC: only PING, REGISTER and EXCHANGE_KEYS
                // replies are exempt, and a null COMMAND counts as needing a MAC.
                return (COMMAND != "PING" && COMMAND != "REGISTER" && COMMAND != "EXCHANGE_KEYS");
            }
        }
        [XmlElement(ElementName = "GW_RESP")]
        public string GW_RESP { get; set; }

        [XmlElement("TRANSACTIONS")]
        public Transactions TRANSACTIONS { get; set; }

        [XmlElement(ElementName = "RESULT_CODE")]
        public string RESULT_CODE { get; set; }

        /// <summary>
        /// Numeric form of RESULT_CODE filled by CreateFromXml; a missing or empty RESULT_CODE
        /// becomes 0.
        /// </summary>
        [XmlIgnore]
        public ResultCode ResultCode { get; internal set; }
        [XmlElement(ElementName = "POS_TEXT")]
        public string POS_TEXT { get; set; }
        [XmlElement(ElementName = "GW_CODE")]
        public string GW_CODE { get; set; }
        [XmlElement(ElementName = "AGGREGATED_CODE")]
        public string AGGREGATED_CODE { get; set; }

        /// <summary>
        /// Command Succesed.
        /// </summary>
        [XmlIgnore]
        public bool IsSuccess { get; internal set; }
        [XmlElement(ElementName = "DATA")]
        public string DATA { get; set; }
        [XmlElement(ElementName = "PAN")]
        public string PAN { get; set; }
        [XmlElement(ElementName = "EXPIRY")]
        public string EXPIRY { get; set; }
        [XmlElement(ElementName = "CVV")]
        public string CVV { get; set; }
        [XmlElement(ElementName = "CUSTOMER_ID")]
        public string CUSTOMER_ID { get; set; }
        [XmlElement(ElementName = "MAIN_CLUB")]
        public string MAIN_CLUB { get; set; }
        [XmlElement(ElementName = "TYPE")]
        public string TYPE { get; set; }
        [XmlElement(ElementName = "SIGNATURE")]
        public string SIGNATURE { get; set; }
        [XmlElement(ElementName = "TRANS_ID")]
        public string TRANS_ID { get; set; }
        /// <summary>
        /// Filled only by CreateFromXml from SIGNATURE; stays null when decoding fails or the reply
        /// is not a completed DEVICE signature event.
        /// </summary>
        [XmlIgnore]
        public Image SigantureImage { get; internal set; }
        [XmlElement(ElementName = "ICON_SELECTED")]
        public string ICON_SELECTED { get; set; }
        [XmlElement(ElementName = "CHAIN")]
        public string CHAIN { get; set; }
        [XmlElement(ElementName = "STORE")]
        public string STORE { get; set; }
        [XmlElement(ElementName = "LANE")]
        public string LANE { get; set; }
        [XmlElement(ElementName = "TMS_MERCHANT_NAME")]
        public string TMS_MERCHANT_NAME { get; set; }
        [XmlElement(ElementName = "MODEL")]
        public string MODEL { get; set; }
        [XmlElement(ElementName = "TMS_STATUS")]
        public string TMS_STATUS { get; set; }
        [XmlElement(ElementName = "SETTLEMENT_STATUS")]
        public string SETTLEMENT_STATUS { get; set; }
        [XmlElement(ElementName = "SETTLEMENT_REPORT")]
        public string SETTLEMENT_REPORT { get; set; }
        [XmlElement(ElementName = "PARAMETER_DOWNLOAD_STATUS")]
        public string PARAMETER_DOWNLOAD_STATUS { get; set; }
        /// <summary>
        /// Not populated by CreateFromXml.
        /// </summary>
        [XmlIgnore]
        public MX.Models.ExternalXmlReports.ApgSettlementReport GwSettlementReport { get; set; }
        [XmlElement(ElementName = "CARD_TOKEN")]
        public string CARD_TOKEN { get; set; }
        /// <summary>
        /// Like GwSettlementReport, not derived by CreateFromXml; CARD_TOKEN stays as received.
        /// </summary>
        [XmlIgnore]
        public string DecodedCardToken { get; set; }
        [XmlElement(ElementName = "MASKED_CARD")]
        public string MASKED_CARD { get; set; }

        [XmlElement(ElementName = "TERMINAL_ID")]
        public string TERMINAL_ID { get; set; }
        /// <summary>
        /// Nested TRANSACTION_DETAILS element, parsed into responseTransactionDetails with its own
        /// receipt, authorization and payment fields.
        /// </summary>
        [XmlElement(ElementName = "TRANSACTION_DETAILS")]
        public responseTransactionDetails TRANSACTION_DETAILS { get; set; }
        [XmlElement(ElementName = "AUTHORIZATIONS")]
        public AUTHORIZATIONS AUTHORIZATIONS { get; set; }
        [XmlElement(ElementName = "SHVA_STATUS")]
        public string SHVA_STATUS { get; set; }
        [XmlElement(ElementName = "DEBIT_STATUS")]
        public string DEBIT_STATUS { get; set; }
        [XmlElement(ElementName = "APP_VERSION")]
        public string APP_VERSION { get; set; }
        [XmlElement(ElementName = "PAYMENT_VERSION")]
        public string PAYMENT_VERSION { get; set; }
        [XmlElement(ElementName = "DEBIT_VERSION")]
        public string DEBIT_VERSION { get; set; }
        [XmlElement(ElementName = "IS_LANE_OPEN")]
        public string IS_LANE_OPEN { get; set; }
        [XmlElement(ElementName = "IS_SESSION_OPEN")]
        public string IS_SESSION_OPEN { get; set; }
        [XmlElement(ElementName = "SHVA_TERM_ID")]
        public string SHVA_TERM_ID { get; set; }
        [XmlElement(ElementName = "WEAVER_ID")]
        public string WEAVER_ID { get; set; }
        [XmlElement(ElementName = "SERIAL_NUMBER")]
        public string SERIAL_NUMBER { get; set; }
        [XmlElement(ElementName = "TERM_SERIAL_NUMBER")]
        public string TERM_SERIAL_NUMBER { get; set; }
        [XmlElement(ElementName = "PARAM_DWLD_IND")]
        public string PARAM_DWLD_IND { get; set; }
        [XmlElement(ElementName = "EMV_CONFIG")]
        public string EMV_CONFIG { get; set; }
        [XmlElement(ElementName = "CASH_APPROVED")]
        public string CASH_APPROVED { get; set; }
        [XmlElement(ElementName = "CHECK_BOX_RESULT")]
        public string CHECK_BOX_RESULT { get; set; }
        [XmlElement(ElementName = "KTK")]
        public string KTK { get; set; }
        [XmlElement(ElementName = "Z_DATA")]
        public string Z_DATA { get; set; }

        /// <summary>
        /// XmlAnyElement keeps each SPLIT_SETTLEMENT_REPORT child as a raw XmlElement instead of
        /// mapping it to a type, so its inner structure is left for the reader of this array to
        /// walk.
        /// </summary>
        [XmlAnyElement(Name="SPLIT_SETTLEMENT_REPORT")]
        public System.Xml.XmlElement[] SPLIT_SETTLEMENT_REPORT { get; set; }


        /// <summary>
        /// Joins COMMAND, EVENT and POS_TEXT with spaces, turning null into empty, and appends DATA
        /// on a new line only when it has non-blank text; for example PING, COMPLETED, null
        /// POS_TEXT and blank DATA give Command: PING COMPLETED with a trailing space.
        /// </summary>
        public override string ToString()
        {
            return "Command: " + (COMMAND == null ? "" : COMMAND) + " " + (EVENT == null ? "" : EVENT) + " " + (POS_TEXT == null ? "" : POS_TEXT)
                + (DATA == null || DATA.Trim() == "" ? "" : "\nDATA:" + DATA);
        }

        public static Response CreateFromXml(string XmlData)
        {
            Response result = null;

            using (StringReader textReader = new StringReader(XmlData))
            {
                // Any deserialization error is caught and turned into a bare Response whose
                // POS_TEXT holds the exception text, so malformed XML yields a Response rather
                // than a deserialization exception.
                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof (Response));
                    result = (Response) xmlSerializer.Deserialize(textReader);
                    result.RowData = XmlData;
                }
                catch (Exception ex)
                {
                    // After this fallback every field is null, so the steps below skip the
                    // signature, leave IsSuccess and IsFinal false and set ResultCode to 0.
                    result = new Response();
                    result.POS_TEXT = ex.ToString();
                }
            }

            if ((result.FUNCTION_GROUP == "DEVICE") && (result.COMMAND.Contains("SIGNATURE")) && (result.EVENT == "COMPLETED") && (result.SIGNATURE != null) && (result.SIGNATURE != string.Empty))
            {
                try
                {
                    // SIGNATURE must be base64 of an image format System.Drawing can read; invalid
                    // base64 or image data lands in the empty catch and leaves SigantureImage
                    // null.
                    byte[] imageBytes = Convert.FromBase64String(result.SIGNATURE);
                    using (System.IO.Stream stream = new System.IO.MemoryStream(imageBytes))
                    {
                        // The image is copied so it stays usable after the stream is disposed
                        // when the using block ends.
                        using (System.Drawing.Image source = System.Drawing.Image.FromStream(stream))
                        {
                            result.SigantureImage = new System.Drawing.Bitmap(source);
                        }
                    }
                }
                catch
                {
                }
            }

            // IsSuccess and IsFinal are only raised here and otherwise default to false; both need
            // an exact match, so an AGGREGATED_CODE of 00 or an EVENT in other casing leaves them
            // false.
            if(result.AGGREGATED_CODE=="0")
                result.IsSuccess = true;
            if (result.EVENT == "COMPLETED")
                result.IsFinal = true;
            // Prefixing 0 turns a null or empty RESULT_CODE into 0 and leaves numbers unchanged,
            // e.g. 12 becomes 012 and parses to 12, before the cast to ResultCode.
            result.ResultCode = (ResultCode)int.Parse("0" + result.RESULT_CODE);

            return result;
        }

        /// <summary>
        /// Same serialization as Transaction.ToXml: GetType() keeps members of any derived type,
        /// and the output is indented without an XML declaration; XmlIgnore members such as
        /// IsSuccess and RowData are not written.
        /// </summary>
        public string ToXml()
        {
            //  remove default xml namespaces
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            //  Get the type of the object.
            Type xmlType = this.GetType();
            //  First parmater of the new XmlSerializer, determines the name of the XML.
            XmlSerializer xmlSerializer = new XmlSerializer(xmlType);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            using (StringWriter textWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    //  Produce the XML string from this object.
                    xmlSerializer.Serialize(xmlWriter, this, ns);
                    //  Return the XML string.
                    return textWriter.ToString();
                }

            }
        }
    }
    
}
