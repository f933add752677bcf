/*
 * Base line item contract: add items from a request or clear them all, each resolving to a
 * LineItemResult.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module
    /// </summary>
    public interface ILineItemsService
    {
        Task<LineItemResult> AddLineItems(AddLineItemRequest request);

        Task<LineItemResult> RemoveAllLineItems();
    }
}
