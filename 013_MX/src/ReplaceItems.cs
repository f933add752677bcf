/*
 * Exposes Commands.Session.REPLACE_ITEMS as ReplaceItems, taking the same arguments as
 * AddLineItems. Everything is forwarded unchanged, with OfferItems defaulting to null and
 * SessionId to 0.
 */
using System.Collections.Generic;
using MX.Models.CommandsStruct.SessionCommands;

namespace MX
{
    public class ReplaceItems : Commands.Session.REPLACE_ITEMS
    {
        public ReplaceItems(string Currency, decimal TransAmount, List<MERCHANDISE_ITEM> MerchandiseItems, decimal SubTotal,  decimal TaxAmount, int SessionId = 0, bool IsTrainingMode = false, List<OFFER_ITEM> OfferItems = null) :
            base(Currency, TransAmount, MerchandiseItems, SubTotal, TaxAmount, SessionId, IsTrainingMode, OfferItems)
        {

        }
    }
}
