/*
 * Exposes Commands.Session.ADD_LINE_ITEM as AddLineItems in the MX namespace. The constructor
 * passes every argument unchanged to the base; OfferItems defaults to null and SessionId to 0.
 */
using System.Collections.Generic;
using MX.Models.CommandsStruct.SessionCommands;

namespace MX
{
    public class AddLineItems : Commands.Session.ADD_LINE_ITEM
    {
        public AddLineItems(string Currency, decimal TransAmount, List<MERCHANDISE_ITEM> MerchandiseItems, decimal SubTotal, decimal TaxAmount, int SessionId = 0, bool IsTrainingMode = false, List<OFFER_ITEM> OfferItems = null) :
            base(Currency, TransAmount, MerchandiseItems, SubTotal, TaxAmount, SessionId, IsTrainingMode, OfferItems)
        {

        }
    }
}
