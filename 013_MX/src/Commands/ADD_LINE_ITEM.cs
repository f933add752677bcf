/*
 * Builds the request for adding line items to a session. Each constructor creates a new request
 * model and copies in the currency and the merchandise and offer lists. It turns the running
 * subtotal, tax and transaction amounts into two-decimal text, then sets the session ID and the
 * training flag ("1" or "0"). The two constructors do the same work and differ only in taking the
 * session ID as an int or as a string.
 */
using MX.Models;
using MX.Models.CommandsStruct.SessionCommands;
using System.Collections.Generic;

namespace MX.Commands
{
    public abstract partial class Session : MxCommands
    {

        public class ADD_LINE_ITEM : Session
        {
            public ADD_LINE_ITEM(string Currency, decimal TransAmount, List<MERCHANDISE_ITEM> MerchandiseItems, decimal SubTotal, decimal TaxAmount, int SessionId = 0, bool IsTrainingMode = false, List<OFFER_ITEM> OfferItems = null)
            {
                // "0.00" always writes two decimals using the current culture's separator, so 5m
                // becomes "5.00" and 12.3m becomes "12.30".
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.ADD_LINE_ITEM()
                {
                    CURRENCY = Currency,
                    RUNNING_SUB_TOTAL = SubTotal.ToString("0.00"),
                    RUNNING_TAX_AMOUNT = TaxAmount.ToString("0.00"),
                    RUNNING_TRANS_AMOUNT = TransAmount.ToString("0.00"),
                    LINE_ITEMS_Lists = new LINE_ITEMS()
                    {
                        MERCHANDISE_ITEM_List = MerchandiseItems,
                        OFFER_ITEM_List = OfferItems
                    }

                };
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            public ADD_LINE_ITEM(string Currency, decimal TransAmount, List<MERCHANDISE_ITEM> MerchandiseItems, decimal SubTotal, decimal TaxAmount, string SessionId, bool IsTrainingMode = false, List<OFFER_ITEM> OfferItems = null)
            {
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.ADD_LINE_ITEM()
                {
                    CURRENCY = Currency,
                    RUNNING_SUB_TOTAL = SubTotal.ToString("0.00"),
                    RUNNING_TAX_AMOUNT = TaxAmount.ToString("0.00"),
                    RUNNING_TRANS_AMOUNT = TransAmount.ToString("0.00"),
                    LINE_ITEMS_Lists = new LINE_ITEMS()
                    {
                        MERCHANDISE_ITEM_List = MerchandiseItems,
                        OFFER_ITEM_List = OfferItems
                    }

                };
                // SessionId must not be null here, because calling ToString on a null string
                // throws.
                RequestModel.SESSION_ID = SessionId.ToString();
                RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }
    }
}
