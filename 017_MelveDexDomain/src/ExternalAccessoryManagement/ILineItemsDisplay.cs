/*
 * Adds a request to show the line item screen to the basic line item calls.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module
    /// </summary>
    public interface ILineItemsDisplay : ILineItemsService
    { 
        Task<LineItemResult> ShowLineItemScreen();
    }
}
