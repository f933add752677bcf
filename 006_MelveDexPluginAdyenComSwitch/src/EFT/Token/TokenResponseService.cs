/*
 * Turns two kinds of reply into the plugin's TransactionResponse. ConstructTransactionResponse
 * reads a Checkout API PaymentResponse from a token payment; it takes ids, token and refusal text
 * from AdditionalData and maps the result code to an authorization status.
 * ConstructCardAcquisitionResponse reads the terminal's card acquisition reply and copies
 * transaction ids, masked card details and the payment token. It then fills amounts, currency,
 * brand and entry mode from the AdditionalResponse string through ProcessAdditionalResponse.
 */
using Adyen.Model.TerminalApi;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch.Services;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Token
{
    internal class TokenResponseService : ITokenResponseService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly IEnumParsingService _enumParsingService;

        public TokenResponseService(IPluginLogger pluginLogger, IEnumParsingService enumParsingService)
        {
            _pluginLogger = pluginLogger;
            _enumParsingService = enumParsingService;
        }

        /// <summary>
        /// The transaction type is set to Purchase. Each AdditionalData lookup falls back to an
        /// empty string when its key is absent.
        /// </summary>
        public TransactionResponse ConstructTransactionResponse(Adyen.Model.Checkout.PaymentResponse adyenResponse, TransactionType type, BaseRequest baseRequest)
        {
            var transactionResponse = new TransactionResponse(baseRequest);
            transactionResponse.TransactionType = TransactionType.Purchase;

            // parse ids from additional response 
            transactionResponse.Ids.AuthCode = adyenResponse.AdditionalData.TryGetValue("authCode", out string authCode) ? authCode : string.Empty;
            transactionResponse.EftMessage = adyenResponse.AdditionalData.TryGetValue("refusalReasonRaw", out string refusalReason) ? refusalReason : string.Empty;
            transactionResponse.TokenData.Id = adyenResponse.AdditionalData.TryGetValue("tokenization.shopperReference", out string shopperReference) ? shopperReference : string.Empty;
            transactionResponse.TokenData.Value = adyenResponse.AdditionalData.TryGetValue("tokenization.storedPaymentMethodId", out string storedPaymentMethodId) ? storedPaymentMethodId : string.Empty;

            transactionResponse.Ids.EFTTransactionId = adyenResponse.PspReference;
            transactionResponse.CardDetails.CardIssuer = adyenResponse.PaymentMethod.Brand;
            // Converts minor units back to major units: a Value of 1234 becomes 12.34.
            transactionResponse.AmountBreakdown.TotalAmount = (decimal)adyenResponse.Amount.Value / 100m;
            // Only Authorised maps to Approved and only Cancelled maps to Cancelled; any other
            // result code is reported as Declined.
            switch (adyenResponse.ResultCode)
            {
                case Adyen.Model.Checkout.PaymentResponse.ResultCodeEnum.Authorised:
                    transactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
                    break;
                case Adyen.Model.Checkout.PaymentResponse.ResultCodeEnum.Cancelled:
                    transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                    break;
                default:
                    transactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                    break;
            }

            return transactionResponse;
        }

        /// <summary>
        /// A card read carries no amounts, so any totals come only from the additional response
        /// string.
        /// </summary>
        public TransactionResponse ConstructCardAcquisitionResponse(SaleToPOIResponse adyenResponse)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TokenResponseService.ConstructCardAcquisitionResponse()");

            // A null response, a null payload and a payload of another type are all handled the
            // same way, logged and raised as CorruptedDataReceived.
            if (!(adyenResponse?.MessagePayload is CardAcquisitionResponse cardResponse))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Received unexpected response from the device, got: " + adyenResponse?.MessagePayload?.GetType() + " Expected: CardAcquisitionResponse");
                throw new EFTException(EFTException.EFTErrorCode.CorruptedDataReceived, "Could not parse the response from the terminal");
            }

            var transactionResponse = new TransactionResponse();

            var saleData = cardResponse.SaleData;
            var poiData = cardResponse.POIData;
            var cardData = cardResponse.PaymentInstrumentData?.CardData;
            var response = cardResponse.Response;

            // SaleReferenceID is preferred as the transaction id when it is present.
            if (!string.IsNullOrEmpty(saleData?.SaleReferenceID))
            {
                transactionResponse.Ids.TransactionId = saleData.SaleReferenceID;
            }
            else if (saleData?.SaleTransactionID != null)
            {
                transactionResponse.Ids.TransactionId = saleData.SaleTransactionID.TransactionID;
            }

            // The terminal's own transaction id becomes the EFT transaction id. Its timestamp is
            // stored as text formatted with the current culture.
            if (poiData?.POITransactionID != null)
            {
                transactionResponse.Ids.EFTTransactionId = poiData.POITransactionID.TransactionID;
                transactionResponse.Ids.TransactionDateTime = poiData.POITransactionID.TimeStamp.ToString();
            }

            if (cardData != null)
            {
                transactionResponse.CardDetails.CardNumber = cardData.MaskedPAN;
                transactionResponse.CardDetails.CardExpiryDate = cardData.SensitiveCardData?.ExpiryDate;
                transactionResponse.CardDetails.CardIssuer = cardData.PaymentBrand;
                transactionResponse.Token = cardData.PaymentToken?.TokenValue;
            }

            // A missing ErrorCondition maps to approved.
            transactionResponse.AuthorizationStatus = _enumParsingService.GetAuthStatus(response.ErrorCondition);
            transactionResponse.ResultCode = _enumParsingService.GetResultCode(response.Result, response.ErrorCondition);
            // Additional response parsing runs after status and result code are set.
            // TransactionType is assigned last, so it is CreateToken whatever happened during
            // parsing.
            ProcessAdditionalResponse(response, ref transactionResponse);

            transactionResponse.TransactionType = TransactionType.CreateToken;
            return transactionResponse;
        }

        
        /// <summary>
        /// Fills fields from a key=value&amp;key=value string. An empty or null string leaves the
        /// response unchanged.
        /// </summary>
        private void ProcessAdditionalResponse(Response response, ref TransactionResponse transactionResponse)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ResponseConstructor.ProcessAdditionalResponse()");
            if (string.IsNullOrEmpty(response.AdditionalResponse))
            {
                return;
            }

            // Splitting on both separators flattens the pairs into alternating keys and values.
            // For example, "posAuthAmountValue=1250&posAuthAmountCurrency=EUR" becomes
            // [posAuthAmountValue, 1250, posAuthAmountCurrency, EUR].
            var tagValues = response.AdditionalResponse.Split('=', '&');
            if (tagValues.Length == 0)
            {
                return;
            }

            // On a known key, ++i moves onto its value, and the loop's own increment then steps to
            // the next key. When a guard skips a value, i is not advanced, so that value is
            // visited next as a key; matching no case, it is passed over.
            for (var i = 0; i < tagValues.Length; i++)
            {
                switch (tagValues[i])
                {
                    // Amounts arrive in minor units, so 1250 becomes 12.50. An amount already
                    // above zero is kept, so a repeated key does not overwrite it. decimal.Parse
                    // uses the current culture and throws FormatException on non-numeric text.
                    case "posAuthAmountValue":
                        if (transactionResponse.AmountBreakdown.TotalAmount <= 0)
                        {
                            transactionResponse.AmountBreakdown.TotalAmount = decimal.Parse(tagValues[++i]) / 100m;
                        }

                        break;
                    // Currency and payment method are not guarded, so the last occurrence wins.
                    // The paymentMethod value also replaces the PaymentBrand copied from the card
                    // data.
                    case "posAuthAmountCurrency":
                        transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(tagValues[++i]);
                        break;
                    case "paymentMethod":
                        transactionResponse.CardDetails.CardIssuer = tagValues[++i];
                        break;
                    case "posAmountCashbackValue":
                        if (transactionResponse.AmountBreakdown.CashbackAmount <= 0)
                        {
                            transactionResponse.AmountBreakdown.CashbackAmount = decimal.Parse(tagValues[++i]) / 100m;
                        }

                        break;
                    case "posAmountGratuityValue":
                        if (transactionResponse.AmountBreakdown.TipAmount <= 0)
                        {
                            transactionResponse.AmountBreakdown.TipAmount = decimal.Parse(tagValues[++i]) / 100m;
                        }
                        break;
                    // The entry mode is mapped only while the verification method is still
                    // Unknown, and it is wrapped in a one-element array for the enum parser.
                    case "posEntryMode":
                        if (transactionResponse.VerificationMethod.Equals(EFTVerificationMethod.Unknown))
                        {
                            var array = new[] { tagValues[++i] };
                            transactionResponse.VerificationMethod = _enumParsingService.GetVerificationMethod(array);
                        }
                        break;
                }
            }
        }
    }
}
