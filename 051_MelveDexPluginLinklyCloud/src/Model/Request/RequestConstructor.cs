/*
 * Builds the JSON bodies for pairing, token, transaction, reprint and settlement calls by filling
 * a model from ISettingsService values and the caller's arguments, then serializing it with
 * Json.NET. The transaction, reprint and settlement methods share TransactionRequest, so any field
 * a method leaves null drops out through the NullValueHandling.Ignore attributes on
 * TransactionChildRequest. Amounts go out as whole cents in strings via ConvertAmountToCents. The
 * class keeps no state, so its methods can be called in any order.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Linkly.Cloud.Model.Request
{
    class RequestConstructor
    {
        /// <summary>
        /// PairCode stays null when no pin is passed and is then written as a JSON null, since
        /// LinklyPairRequest sets no null handling.
        /// </summary>
        public string CreatePairRequest(ISettingsService settingsService, string pin = null)
        {
            var pairRequest = new LinklyPairRequest
            {
                Username = settingsService.GetValueString(SettingType.UserName),
                Password = settingsService.GetValueString(SettingType.Password),
                PairCode = pin
            };

            return JsonConvert.SerializeObject(pairRequest);
        }

        public string CreateTokenRequest(ISettingsService settingsService, string secret)
        {
            var pairRequest = new LinklyTokenRequest
            {
                Secret = secret,
                PosName = settingsService.GetValueString(SettingType.SoftwareName),
                PosVersion = settingsService.GetValueString(SettingType.SoftwareVersion),
                PosId = settingsService.GetValueString(SettingType.POSId),
                PosVendorId = settingsService.GetValueString(SettingType.SoftwareManufacturer)
            };

            return JsonConvert.SerializeObject(pairRequest);
        }




        public string CreateTransactionRequest(ISettingsService settingsService, BaseRequest transRequest,
            string txnType, string sessionId, string token)
        {
            var request = new TransactionRequest {Request = new TransactionChildRequest()};
            request.Request.Merchant = settingsService.GetValueString(SettingType.MerchantID);
            request.Request.TxnType = txnType;
            // AmtPurchase starts as the full total, and the cashback branch below replaces it.
            request.Request.AmtPurchase = ConvertAmountToCents(transRequest.AmountBreakdown.TotalAmount);

            // Refund doesn't provide this info
            if (transRequest.AmountBreakdown.CashbackAmount > 0m)
            {
                // Purchase amount needs to be sent without cash out amount
                request.Request.AmtPurchase =
                    ConvertAmountToCents(transRequest.AmountBreakdown.TotalAmount -
                                         transRequest.AmountBreakdown.CashbackAmount);
                // Example: a total of 25.00 with 5.00 cashback sends AmtPurchase "2000" and
                // AmtCash "500". With no cashback, AmtCash stays null and is left out of the JSON.
                request.Request.AmtCash =
                    ConvertAmountToCents(transRequest.AmountBreakdown.CashbackAmount);
            }

            request.Request.TxnRef = transRequest.TransactionId;
            request.Request.Application = settingsService.GetValueString(SettingType.ApplicationID);
            // The boolean setting is sent as the string "1" or "0".
            request.Request.CutReceipt = settingsService.GetValueBool(SettingType.CutReceipt) ? "1" : "0";
            request.Request.ReceiptAutoPrint = settingsService.GetValueString(SettingType.ReceiptAutoPrint);
            request.Request.CurrencyCode = transRequest.AmountBreakdown.CurrencyCode.ToString();
            // Created for every transaction so that PAT can always be set, while PLB or RFN are
            // filled only for the matching request type.
            request.Request.PurchaseAnalysisData = new PurchaseAnalysisData();

            // Special item parameters
            if (transRequest is PurchaseRequest)
            {
                request.Request.PurchaseAnalysisData.PLB =
                    ((PurchaseRequest) transRequest).EnablePLB ? "1" : "0";
                // EnableTip is set only here, so refunds and other request types leave it null and
                // omit it.
                request.Request.EnableTip = settingsService.GetValueBool(SettingType.TipOption);
            }
            else if (transRequest is RefundRequest)
            {
                // RFN takes the original EFT transaction id. When OriginalIds is null, the ?.
                // operator gives null and RFN is omitted.
                request.Request.PurchaseAnalysisData.RFN =
                    ((RefundRequest) transRequest).OriginalIds?.EFTTransactionId;
            }

            request.Request.PurchaseAnalysisData.PAT = "1";

            return JsonConvert.SerializeObject(request);
        }

        public string CreateReprintRequest(ISettingsService settingsService, string sessionId, 
            string originalTxnRef, string token)
        {
            var request = new TransactionRequest
            {
                Request = new TransactionChildRequest
                {
                    Merchant = settingsService.GetValueString(SettingType.MerchantID),
                    Application = settingsService.GetValueString(SettingType.ApplicationID),
                    ReceiptAutoPrint = settingsService.GetValueString(SettingType.ReceiptAutoPrint),
                    ReprintType = settingsService.GetValueString(SettingType.ReprintType)
                }
            };

            // A null or empty reference leaves OriginalTxnRef null, so the key is omitted rather
            // than sent empty.
            if (!string.IsNullOrEmpty(originalTxnRef))
            {
                request.Request.OriginalTxnRef = originalTxnRef;
            }

            return JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// No amounts or transaction type are set, so only the merchant, settlement type,
        /// application and receipt options reach the JSON.
        /// </summary>
        public string CreateSettlementRequest(ISettingsService settingsService, string settlementType, string sessionId, string token)
        {
            var request = new TransactionRequest
            {
                Request = new TransactionChildRequest
                {
                    Merchant = settingsService.GetValueString(SettingType.MerchantID),
                    SettlementType = settlementType,
                    Application = settingsService.GetValueString(SettingType.ApplicationID),
                    ReceiptAutoPrint = settingsService.GetValueString(SettingType.ReceiptAutoPrint),
                    CutReceipt = settingsService.GetValueBool(SettingType.CutReceipt) ? "1" : "0"
                }
            };

            return JsonConvert.SerializeObject(request);
        }

        private string ConvertAmountToCents(decimal amount)
        {
            // decimal.ToInt32 truncates any fraction beyond two places toward zero, so 12.345
            // becomes "1234". It throws OverflowException outside the Int32 range.
            return decimal.ToInt32(amount * 100).ToString();
        }
    }
}
