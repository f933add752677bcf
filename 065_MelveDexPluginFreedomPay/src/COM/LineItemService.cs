/*
 * Turns the line items of a request into an XML Items element, keeps it in the public LineItems
 * field for other code to read, and clears it on removal. Both methods finish synchronously
 * without awaiting anything and always report success.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace MelveDex.Plugin.FreedomPay.COM
{
    public class LineItemService : ILineItemsService
    {
        #region Private Fields

        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Holds only the latest set: each AddLineItems call replaces it, and RemoveAllLineItems
        /// sets it to null. Null differs from the empty Items element that a request with no items
        /// produces.
        /// </summary>
        public XElement LineItems;

        #endregion

        #region Constructors

        public LineItemService(PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        #endregion

        public async Task<LineItemResult> AddLineItems(AddLineItemRequest request)
        {
            XNamespace pcXml = (XNamespace)"http://freeway.freedompay.com/";

            _pluginLogger.Log(LoggingLevel.TRACE, "LineItemService.AddLineItems");

            var lineItems = new XElement("Items");
            foreach (LineItem item in request.LineItems)
            {
                // Only the field elements sit in the gateway namespace; Items and Item have none.
                // A null value such as a missing UPC gives an empty element, and saleCode is
                // always S.
                var lineItem = new XElement("Item",
                    new XElement(pcXml + "productCode", item.SKU),
                    new XElement(pcXml + "productDescription", item.Description),
                    new XElement(pcXml + "commodityCode", item.UPC),
                    new XElement(pcXml + "unitPrice", item.UnitPrice),
                    new XElement(pcXml + "quantity", item.Quantity),
                    new XElement(pcXml + "totalAmount", item.ExtendedPrice),
                    new XElement(pcXml + "taxAmount", item.TaxAmount),
                    new XElement(pcXml + "unitOfMeasure", item.UnitOfMeasure),
                    new XElement(pcXml + "saleCode", "S"));

                lineItems.Add(lineItem);
            }
            LineItems = lineItems;

            return LineItemResult.Success;
        }

        public async Task<LineItemResult> RemoveAllLineItems()
        {
            LineItems = null;

            return LineItemResult.Success;
        }
    }
}
