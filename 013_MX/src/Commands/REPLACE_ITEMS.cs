/*
 * Builds a replace-items request with the same fields as the add-line-item command but a different
 * request model type. It fills in the currency, the running subtotal, tax and transaction amounts
 * as two-decimal text, and the merchandise and offer lists, then sets the session ID and the
 * training flag. The two constructors differ only in taking the session ID as an int or a string.
 */
using MX.Models;
using MX.Models.CommandsStruct.SessionCommands;
using System.Collections.Generic;

namespace MX.Commands
{
    public abstract partial class Session : MxCommands
    {
        public class REPLACE_ITEMS : Session
        {
            /// <summary>
            /// OfferItems defaults to null and is stored unchanged, so no empty list is created;
            /// the int SessionId defaults to 0, which is written as "0".
            /// </summary>
            public REPLACE_ITEMS(string Currency, decimal TransAmount, List<MERCHANDISE_ITEM> MerchandiseItems, decimal SubTotal, decimal TaxAmount, int SessionId = 0, bool IsTrainingMode = false, List<OFFER_ITEM> OfferItems = null)
            {
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.REPLACE_ITEMS()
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

            /// <summary>
            /// SessionId has no default here, so a call without a session ID always resolves to the
            /// int overload; a null string throws at its ToString call.
            /// </summary>
            public REPLACE_ITEMS(string Currency, decimal TransAmount, List<MERCHANDISE_ITEM> MerchandiseItems, decimal SubTotal, decimal TaxAmount, string SessionId, bool IsTrainingMode = false, List<OFFER_ITEM> OfferItems = null)
            {
                RequestModel = new MX.Models.CommandsStruct.SessionCommands.REPLACE_ITEMS()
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

        }
    }
}
