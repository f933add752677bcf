/*
 * Model for the SESSION/ADD_LINE_ITEM request, plus the line-item types it shares with
 * REPLACE_ITEMS. Running totals are plain strings, so the caller formats amounts. Items go into
 * LINE_ITEMS as two lists that XmlSerializer writes as repeated MERCHANDISE and OFFER elements.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MX.Models.CommandsStruct.SessionCommands
{
    [System.Xml.Serialization.XmlRoot("TRANSACTION")]
    public class ADD_LINE_ITEM : Transaction
    {
        [System.Xml.Serialization.XmlElement("CURRENCY", Order = 7)]
        public string CURRENCY { get; set; }
        [System.Xml.Serialization.XmlElement("RUNNING_SUB_TOTAL", Order = 8)]
        public string RUNNING_SUB_TOTAL { get; set; }
        [System.Xml.Serialization.XmlElement("RUNNING_TRANS_AMOUNT", Order = 9)]
        public string RUNNING_TRANS_AMOUNT { get; set; }
        [System.Xml.Serialization.XmlElement("RUNNING_TAX_AMOUNT", Order = 10)]
        public string RUNNING_TAX_AMOUNT { get; set; }
        [System.Xml.Serialization.XmlElement("LINE_ITEMS", Order = 11)]
        public LINE_ITEMS LINE_ITEMS_Lists = new LINE_ITEMS();

        public ADD_LINE_ITEM()
        {
            FUNCTION_GROUP = "SESSION";
            COMMAND = "ADD_LINE_ITEM";
        }
    }

    /// <summary>
    /// XmlElement on a List makes XmlSerializer write each entry as a sibling element directly
    /// inside LINE_ITEMS, with no wrapper; a null list writes nothing, and Order puts all
    /// merchandise entries before all offers.
    /// </summary>
    public class LINE_ITEMS
    {
        [System.Xml.Serialization.XmlElement("MERCHANDISE", Order = 1)]
        public List<MERCHANDISE_ITEM> MERCHANDISE_ITEM_List;

        [System.Xml.Serialization.XmlElement("OFFER", Order = 2)]
        public List<OFFER_ITEM> OFFER_ITEM_List;
    }

    /// <summary>
    /// The XmlRoot name applies only when an item is serialized on its own; inside LINE_ITEMS the
    /// element name comes from the XmlElement on the list.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("MERCHANDISE")]
    public class MERCHANDISE_ITEM
    {
        [System.Xml.Serialization.XmlElement("TYPE", Order = 1)]
        public string TYPE { get; set; }

        [System.Xml.Serialization.XmlElement("LINE_ITEM_ID", Order = 2)]
        public string LINE_ITEM_ID { get; set; }

        [System.Xml.Serialization.XmlElement("SKU", Order = 3)]
        public string SKU { get; set; }

        [System.Xml.Serialization.XmlElement("UPC", Order = 4)]
        public string UPC { get; set; }

        [System.Xml.Serialization.XmlElement("UNIT_PRICE", Order = 5)]
        public string UNIT_PRICE { get; set; }

        [System.Xml.Serialization.XmlElement("DESCRIPTION", Order = 6)]
        public string DESCRIPTION { get; set; }

        [System.Xml.Serialization.XmlElement("SECONDERY_DESC", Order = 7)]
        public string SECONDERY_DESC { get; set; }

        [System.Xml.Serialization.XmlElement("EXTENDED_PRICE", Order = 8)]
        public string EXTENDED_PRICE { get; set; }

        /// <summary>
        /// QUANTITY, UNIT_PRICE and EXTENDED_PRICE are independent strings; nothing in this type
        /// computes one from the others.
        /// </summary>
        [System.Xml.Serialization.XmlElement("QUANTITY", Order = 9)]
        public string QUANTITY { get; set; }

        [System.Xml.Serialization.XmlElement("UNIT", Order = 10)]
        public string UNIT { get; set; }

        [System.Xml.Serialization.XmlElement("ORDER", Order = 11)]
        public string ORDER { get; set; }
    }

    /// <summary>
    /// Offer entry, following the same root-name rule as MERCHANDISE_ITEM.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("OFFER")]
    public class OFFER_ITEM
    {
        [System.Xml.Serialization.XmlElement("TYPE", Order = 1)]
        public string TYPE { get; set; }

        [System.Xml.Serialization.XmlElement("LINE_ITEM_ID", Order = 2)]
        public string LINE_ITEM_ID { get; set; }

        [System.Xml.Serialization.XmlElement("SKU", Order = 3)]
        public string SKU { get; set; }

        [System.Xml.Serialization.XmlElement("DESCRIPTION", Order = 4)]
        public string DESCRIPTION { get; set; }

        [System.Xml.Serialization.XmlElement("SECONDERY_DESC", Order = 5)]
        public string SECONDERY_DESC { get; set; }

        [System.Xml.Serialization.XmlElement("OFFER_AMOUNT", Order = 6)]
        public string OFFER_AMOUNT { get; set; }

        /// <summary>
        /// OFFER_LINE_ITEM is a separate string from LINE_ITEM_ID; nothing in this type links it to
        /// a merchandise entry.
        /// </summary>
        [System.Xml.Serialization.XmlElement("OFFER_LINE_ITEM", Order = 7)]
        public string OFFER_LINE_ITEM { get; set; }

        [System.Xml.Serialization.XmlElement("ORDER", Order = 8)]
        public string ORDER { get; set; }
        
    }
}
