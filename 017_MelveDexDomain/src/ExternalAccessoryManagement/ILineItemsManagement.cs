/*
 * Extends the basic add and clear calls with updating and removing single items, each answering
 * with a LineItemResult.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module
    /// </summary>
    public interface ILineItemsManagement : ILineItemsService
    {
        Task<LineItemResult> UpdateLineItem(UpdateLineItemRequest request);
        Task<LineItemResult> RemoveLineItem(RemoveLineItemRequest request);
    }
}
