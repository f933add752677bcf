using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    /// <summary>
    /// Fills ids the terminal left empty in the response, using the values from the request.
    /// </summary>
    internal static class DataValidation
    {
        public static void ValidateReturnValues(TransactionResponse response, BaseRequest request)
        {
            //copy transaction id from the original request if it is not set in the response
            if (string.IsNullOrEmpty(response.Ids.TransactionId))
            {
                response.Ids.TransactionId = request.TransactionId;
            }

            //copy eft transaction Id from the original request to the response if it is not set in the response
            if (string.IsNullOrEmpty(response.Ids.EFTTransactionId))
            {
                // For purchase and completion requests the original EFT id is copied, and may
                // itself be null.
                if (request is PurchaseRequest tpPurchaseRequest)
                {
                    response.Ids.EFTTransactionId = tpPurchaseRequest.OriginalIds?.EFTTransactionId;
                }

                if (request is FinalizePreAuthRequest tpFinalizePreAuthRequest)
                {
                    response.Ids.EFTTransactionId = tpFinalizePreAuthRequest.OriginalIds?.EFTTransactionId;
                }
            }
        }
    }
}
