using System.Collections.Generic;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// One line of a basket shown on the terminal. ID is a string, as RemoveLineItemRequest.IDs are.
    /// </summary>
    public class LineItem
    {
        public string ID { get; set; }
        public string SKU { get; set; }
        public string Description { get; set; }
        public string UPC { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal ExtendedPrice { get; set; }
        public int TaxIndex { get; set; }
        public decimal TaxAmount { get; set; }
        public string UnitOfMeasure { get; set; }
        public List<Offer> Offer { get; set; }
    }
}
