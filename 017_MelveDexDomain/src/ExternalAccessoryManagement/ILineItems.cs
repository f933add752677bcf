/*
 * Module that hands out the ILineItemsService used to send line items.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Module
    /// </summary>
    public interface ILineItems
    {
        ILineItemsService GetLineItemsService();
    }
}
