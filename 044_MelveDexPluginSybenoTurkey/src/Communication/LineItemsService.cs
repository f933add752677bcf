/*
 * Turns a list of sale line items into device item records and sends them to the fiscal device
 * through DAL. It can also void every item on the device. AddLineItems builds each record with
 * GetItem and packs it into a 16 KB byte buffer through DAL.PrepareItem. The buffer is sent
 * whenever a line carries several offers, and once more at the end. Results come back as Success
 * or Error, and EFTException is the only failure mapped to Error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Sybeno.Turkey;
using MelveDex.Plugin.Sybeno.Turkey.Communication;
using MelveDex.Plugin.Sybeno.Turkey.Communication.Objects;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class LineItemsService : ILineItemsService
    {
        private readonly DAL DAL;

        public LineItemsService(DAL dal)
        {
            this.DAL = dal;
        }

        public Task<LineItemResult> AddLineItems(AddLineItemRequest request)
        {
            try
            {
                byte[] items = new byte[16 * 1024];
                int size = 0;

                for (int i = 0; i < request.LineItems.Count; ++i)
                {
                    LineItem li = request.LineItems[i];
                    ST_ITEM stItem = GetItem(li);
                    if (li.Offer != null)
                    {
                        // A single offer is attached to the item itself as a promotion. An
                        // OfferAmount of 2.5 becomes 250, and the int cast drops any fraction
                        // beyond hundredths.
                        if (li.Offer.Count == 1)
                        {
                            stItem.promotion = new promotion()
                            {
                                amount = (int)(li.Offer.First().OfferAmount * 100),
                                ticketMsg = li.Offer.First().Description ?? string.Empty,
                                type = 1
                            };
                        }
                    }
                    DAL.PrepareItem(stItem, ref items, ref size);
                    // With more than one offer, everything buffered so far, this item included, is
                    // sent first and the buffer is reset. Each offer is then applied against index
                    // i, the item's position in the request.
                    if (li.Offer?.Count > 1)
                    {
                        DAL.SendItems(items, Convert.ToUInt16(size));
                        items = new byte[16 * 1024];
                        size = 0;

                        foreach (var offer in li.Offer)
                        {
                            DAL.ApplyOffer(offer, i);
                        }
                    }
                }

                // Sends whatever is still buffered after the last multi-offer flush; this is
                // skipped when that flush left the buffer empty.
                if (size != 0)
                {
                    DAL.SendItems(items, Convert.ToUInt16(size));
                }

                return Task.Run(() => LineItemResult.Success);
            }
            catch(EFTException)
            {
                return Task.Run(() => LineItemResult.Error);
            }
        }

        /// <summary>
        /// UnitPrice is scaled to hundredths before ParseAmount receives it as text, so 12.5
        /// becomes 1250. The tax index picks the department, and the currency is fixed to TL.
        /// </summary>
        public static ST_ITEM GetItem(LineItem lineItem)
        {
            ST_ITEM stItem = new ST_ITEM();
            stItem.type = 1;
            stItem.deptIndex = (byte)lineItem.TaxIndex;
            stItem.amount = (uint)Core.AmountService.ParseAmount((lineItem.UnitPrice * 100).ToString());
            stItem.currency = Convert.ToUInt16(ECurrency.CURRENCY_TL);
            stItem.count = (uint)lineItem.Quantity;
            stItem.unitType = 0;
            stItem.pluPriceIndex = 0;
            stItem.countPrecition = 0;
            stItem.name = lineItem.Description;
            stItem.barcode = "";
            return stItem;
        }

        /// <summary>
        /// Asks the device to void all items. Only EFTException becomes Error; other exceptions
        /// reach the caller directly.
        /// </summary>
        public Task<LineItemResult> RemoveAllLineItems()
        {
            try
            {
                DAL.VoidAllItems();
                return Task.Run(() => LineItemResult.Success);
            }
            catch (EFTException)
            {
                return Task.Run(() => LineItemResult.Error);
            }
        }

    }
}
