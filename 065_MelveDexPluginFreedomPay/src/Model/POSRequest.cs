/*
 * Describes the request message that XmlSerializer turns into a POSRequest XML document, with each
 * property written as a child element of the same name. Value-type properties are always emitted,
 * even at their default, while null strings are left out and the two nullable amounts are written
 * as nil elements.
 */
using System.Xml.Serialization;

namespace MelveDex.Plugin.FreedomPay.Model
{
    [XmlRoot(ElementName = "POSRequest")]
    public class POSRequest
    {
        [XmlElement(ElementName = "RequestType")]
        public string RequestType { get; set; }

        [XmlElement(ElementName = "StoreId")]
        public string StoreId { get; set; }

        [XmlElement(ElementName = "TerminalId")]
        public string TerminalId { get; set; }

        /// <summary>
        /// Non-nullable, so an unset charge is still serialized, as 0.
        /// </summary>
        [XmlElement(ElementName = "ChargeAmount")]
        public decimal ChargeAmount { get; set; }

        /// <summary>
        /// With IsNullable set, a null tip is written as an empty element marked xsi:nil="true"
        /// rather than omitted; TaxAmount below behaves the same way.
        /// </summary>
        [XmlElement(ElementName = "TipAmount", IsNullable = true)]
        public decimal? TipAmount { get; set; }

        [XmlElement(ElementName = "TaxAmount", IsNullable = true)]
        public decimal? TaxAmount { get; set; }

        [XmlElement(ElementName = "MerchantReferenceCode")]
        public string MerchantReferenceCode { get; set; }

        [XmlElement(ElementName = "ClientEnvironment")]
        public string ClientEnvironment { get; set; }

        [XmlElement(ElementName = "InvoiceNumber")]
        public string InvoiceNumber { get; set; }

        /// <summary>
        /// An unset lane still goes out as 0, since int has no null state.
        /// </summary>
        [XmlElement(ElementName = "LaneId")]
        public int LaneId { get; set; }

        [XmlElement(ElementName = "WorkstationId")]
        public string WorkstationId { get; set; }

        [XmlElement(ElementName = "Currency")]
        public string Currency { get; set; }

        /// <summary>
        /// The hotel dates and rates are strings, so whatever text the caller assigns is sent with
        /// no date or number formatting applied.
        /// </summary>
        [XmlElement(ElementName = "Hotel_CheckInDate")]
        public string Hotel_CheckInDate { get; set; }

        [XmlElement(ElementName = "Hotel_CheckOutDate")]
        public string Hotel_CheckOutDate { get; set; }

        [XmlElement(ElementName = "Hotel_FolioNumber")]
        public string Hotel_FolioNumber { get; set; }

        [XmlElement(ElementName = "Hotel_RoomRate")]
        public string Hotel_RoomRate { get; set; }

        [XmlElement(ElementName = "Hotel_RoomTax")]
        public string Hotel_RoomTax { get; set; }

        [XmlElement(ElementName = "IndustryType")]
        public string IndustryType { get; set; }

        [XmlElement(ElementName = "RequestId")]
        public string RequestId { get; set; }

        [XmlElement(ElementName = "VerbalAuthCode")]
        public string VerbalAuthCode { get; set; }

        [XmlElement(ElementName = "ForcedEntryMode")]
        public string ForcedEntryMode { get; set; }

        /// <summary>
        /// Serialized as the XML boolean text "true" or "false", and written even when false.
        /// </summary>
        [XmlElement(ElementName = "AutoVoidChain")]
        public bool AutoVoidChain { get; set; }

        [XmlElement(ElementName = "TokenType")]
        public int TokenType { get; set; }

        [XmlElement(ElementName = "CardNumber")]
        public string CardNumber { get; set; }

        /// <summary>
        /// A string rather than a bool, so its text is passed through verbatim.
        /// </summary>
        [XmlElement(ElementName = "AllowPartial")]
        public string AllowPartial { get; set; }
    }
}
