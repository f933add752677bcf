/*
 * Request shapes for adding, updating and removing line items, each inheriting running subtotal,
 * tax and transaction totals that start at zero. Add takes a list of LineItem, update takes one
 * item and removal takes string IDs.
 */
using System.Collections.Generic;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public class BaseLineItemRequest
    {
        public decimal RunningSubTotal { get; set; } = 0.0M;
        public decimal RunningTaxAmount { get; set; } = 0.0M;
        public decimal RunningTransAmount { get; set; } = 0.0M;
    }

    public class AddLineItemRequest : BaseLineItemRequest
    {
        public List<LineItem> LineItems { get; set; }
    }

    public class UpdateLineItemRequest : BaseLineItemRequest
    {
        public LineItem LineItem { get; set; }
    }

    public class RemoveLineItemRequest : BaseLineItemRequest
    {
        public List<string> IDs { get; set; }
    }
}
