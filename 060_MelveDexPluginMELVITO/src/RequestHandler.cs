/*
 * Builds the RestSharp requests for ping, purchase, MOTO, refund, settlement and transaction
 * lookup. Each one gets a URL from RequestUrl and the POS headers from SetRequestHeader. Purchase,
 * refund and MOTO also write the transaction id and service name to the key/value store.
 * CreateGetLastTransactionRequest later reads those two values back to rebuild the lookup URL and
 * posRefId. Amounts are converted from currency units to whole minor units before being put in the
 * JSON body.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.MELVITO.Requests;
using RestSharp;
using System;

namespace MelveDex.Plugin.MELVITO
{
    internal class RequestHandler
    {
        /// <summary>
        /// Create ping request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="settingsService"></param>
        /// <returns></returns>
        public static RestRequest CreatePingRequest(RestRequest request, ISettingsService settingsService)
        {
            // Ping needs only the headers. The caller has already built the URL.
            request = SetRequestHeader(request, settingsService);
            return request;
        }

        /// <summary>
        /// Create Purchase Request
        /// </summary>
        /// <param name="lsRequest"></param>
        /// <param name="settingsService"></param>
        /// <param name="keyValueStoreService"></param>
        /// <returns></returns>
        public static RestRequest CreatePurchaseRequest(PurchaseRequest lsRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            // set posRef in key value store, to be used by GetLastTransaction
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), lsRequest.TransactionId);
            // Storing the service name lets a later GetLastTransaction query the same service path
            // that this sale used.
            keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), MX51ServiceName.Purchase);

            // For example, a host address E gives the URL E/purchase.
            var requestUrl = new RequestUrl(settingsService, MX51ServiceName.Purchase);
            var request = new RestRequest(requestUrl.FinalURL, Method.POST);

            var requestParameters = new MakePurchaseRequest();
            requestParameters.posRefId = lsRequest.TransactionId;
            // posId is always sent as an empty string in every request built here.
            requestParameters.posId = "";

            //Get total
            decimal totalAmt = AmountConversion(lsRequest.AmountBreakdown.TotalAmount);
            // Each amount is multiplied by 100. For example, a TotalAmount of 12.34 becomes 1234.
            decimal surchargeAmt = AmountConversion(lsRequest.AmountBreakdown.SurchargeAmount);
            decimal cashbackAmt = AmountConversion(lsRequest.AmountBreakdown.CashbackAmount);
            decimal tipAmt = AmountConversion(lsRequest.AmountBreakdown.TipAmount);

            // The cast to int drops any fraction left after scaling. For example, 12.345 becomes
            // 1234.5 and then 1234.
            requestParameters.purchaseAmount = (int)totalAmt;
            requestParameters.tipAmount = (int)tipAmt;
            requestParameters.surchargeAmount = (int)surchargeAmt;
            requestParameters.cashoutAmount = (int)cashbackAmt;
            requestParameters.promptForCashout = false;

            // SetRequestHeader adds headers to the same request object it receives, so request1
            // and request are the same instance.
            var request1 = SetRequestHeader(request, settingsService);
            request1.AddJsonBody(requestParameters);

            return request1;
        }

        /// <summary>
        /// Create Refund Request
        /// </summary>
        /// <param name="lsRequest"></param>
        /// <param name="settingsService"></param>
        /// <param name="keyValueStoreService"></param>
        /// <returns></returns>
        public static RestRequest CreateRefundRequest(RefundRequest lsRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            // set posRef in key value store, to be used by GetLastTransaction
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), lsRequest.TransactionId);
            // Overwrites the purchase or MOTO values stored earlier, so only the most recent
            // transaction can be looked up this way.
            keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), MX51ServiceName.Refund);

            var requestUrl = new RequestUrl(settingsService, MX51ServiceName.Refund);
            var request = new RestRequest(requestUrl.FinalURL, Method.POST);

            var requestParameters = new MakeRefundRequest();
            requestParameters.posRefId = lsRequest.TransactionId;
            requestParameters.posId = "";

            // Get Refund Amount
            var refundAmt = AmountConversion(lsRequest.AmountBreakdown.TotalAmount);
            // Only the total amount is sent for a refund. Tip, surcharge and cashback are not
            // read.
            requestParameters.refundAmount = (int)refundAmt;

            var request1 = SetRequestHeader(request, settingsService);
            request1.AddJsonBody(requestParameters);

            return request1;
        }

        /// <summary>
        /// Create MOTO Request
        /// </summary>
        /// <param name="lsRequest"></param>
        /// <param name="settingsService"></param>
        /// <param name="keyValueStoreService"></param>
        /// <returns></returns>
        public static RestRequest CreateMOTORequest(MelveDex.Domain.EFT.PurchaseRequest lsRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            // Stores the same keys as a purchase, so MOTO lookups go to the moto service path.
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), lsRequest.TransactionId);
            keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), MX51ServiceName.Moto);

            var requestUrl = new RequestUrl(settingsService, MX51ServiceName.Moto);
            var request = new RestRequest(requestUrl.FinalURL, Method.POST);

            var requestParameters = new MakeMOTORequest();
            requestParameters.posRefId = lsRequest.TransactionId;
            requestParameters.posId = "";

            decimal totalAmt = AmountConversion(lsRequest.AmountBreakdown.TotalAmount);
            decimal surchargeAmt = AmountConversion(lsRequest.AmountBreakdown.SurchargeAmount);

            requestParameters.purchaseAmount = (int)totalAmt;
            requestParameters.surchargeAmount = (int)surchargeAmt;
            // Unlike purchase, MOTO sends no tip or cashback, only the total and surcharge.
            requestParameters.supressMerchantPassword = false;

            var request1 = SetRequestHeader(request, settingsService);
            request1.AddJsonBody(requestParameters);

            return request1;
        }

        /// <summary>
        /// Create Settlement Request
        /// </summary>
        /// <param name="settingsService"></param>
        /// <param name="isEnq"></param>
        /// <returns></returns>
        public static RestRequest CreateSettlementRequest(ISettingsService settingsService, bool isEnq = false)
        {
            // Each settlement gets a fresh GUID as its posRefId. Nothing is written to the
            // key/value store, so GetLastTransaction is not pointed at it.
            var newGuid = Guid.NewGuid();
            var posRef = newGuid.ToString();

            // isEnq selects the enquiry path. For example, true gives E/settlement_enquiry and
            // false gives E/settlement.
            var enqOrStl = string.Empty;
            if(isEnq){
                enqOrStl = MX51ServiceName.SettlementEnq;
            }
            else{
                enqOrStl = MX51ServiceName.Settlement;
            }
            
            var requestUrl = new RequestUrl(settingsService, enqOrStl);
            var request = new RestRequest(requestUrl.FinalURL, Method.POST);

            var requestParameters = new MakeSettlementRequest();
            requestParameters.posRefId = posRef;
            requestParameters.posId = "";

            var request1 = SetRequestHeader(request, settingsService);
            request1.AddJsonBody(requestParameters);

            return request1;
        }

        /// <summary>
        /// To create request for GetLastTransaction 
        /// </summary>
        /// <param name="settingsService"></param>
        /// <param name="keyValueStoreService"></param>
        /// <returns></returns>
        public static RestRequest CreateGetLastTransactionRequest(ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            // To retrieve last service called
            string service = keyValueStoreService.GetString(SettingType.TransactionType.ToString(), "");

            // If nothing was stored, service is empty and the URL becomes the host address
            // followed by a bare slash.
            var requestUrl = new RequestUrl(settingsService, service);
            // No Method is given, so RestSharp's default GET is used. The parameters below then go
            // out as query string values.
            var request = new RestRequest(requestUrl.FinalURL);

            // To retrieve last PosRefID called
            var posRef = keyValueStoreService.GetString(SettingType.SaleId.ToString(), "");

            var request1 = SetRequestHeader(request, settingsService);
            // posRefId comes back from the store as written by the last purchase, MOTO or refund
            // request.
            request1.AddParameter("posRefId", posRef);
            request1.AddParameter("posId", "");

            return request1;
        }

        /// <summary>
        /// Create request to retrieve transaction
        /// </summary>
        /// <param name="originalIds"></param>
        /// <param name="settingsService"></param>
        /// <returns></returns>
        public static RestRequest CreateGetTransactionRequest(TransactionIdentification originalIds, ISettingsService settingsService)
        {
            // Using the additional id to determine the service called
            string service = originalIds.AdditionalId;
            // AdditionalId holds the service name that ResponseHandler copied from the store, so
            // the lookup goes to the same service as the original transaction.
            var requestUrl = new RequestUrl(settingsService, service);
            var request = SetRequestHeader(new RestRequest(requestUrl.FinalURL), settingsService);

            // TransactionId serves as posRefId, which is the value purchase and refund requests
            // sent.
            request.AddParameter("posRefId", originalIds.TransactionId);
            request.AddParameter("posId", "");

            return request;
        }

        /// <summary>
        /// Set header for restrequest
        /// </summary>
        /// <param name="request"></param>
        /// <param name="settingsService"></param>
        /// <returns></returns>
        internal static RestRequest SetRequestHeader(RestRequest request, ISettingsService settingsService)
        {
            // These three header values come from the same settings that DAL.CheckSettings
            // requires to be non-empty.
            request.AddHeader("POS-Name", settingsService.GetValueString(SettingType.Company));
            request.AddHeader("POS-Version", settingsService.GetValueString(SettingType.Version));
            request.AddHeader("Content-Type", settingsService.GetValueString(SettingType.ContentType));
            return request;
        }

        /// <summary>
        /// Amount is to base 100
        /// </summary>
        /// <param name="Amt"></param>
        /// <returns></returns>
        private static decimal AmountConversion(decimal Amt)
        {
            // Scales to hundredths. The callers then truncate the result with an int cast.
            return Amt * 100;
        }
    }
}
