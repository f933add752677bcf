/*
 * Builds signed REST requests for the payment service's v1 API: customers, hosted card collection,
 * card and wallet payments, refunds, payment lookup and the country list. Each public builder
 * turns domain objects and settings into a JSON string. AddDefaultValues then prefixes the path,
 * attaches that string as the body and adds headers for the access key, salt, timestamp and an
 * HMAC signature over the same string. Wallet checkouts first parse the wallet token carried in
 * the checkout's card-token field and copy its fields into the outgoing body.
 */
using MelveDex.Domain;
using MelveDex.Domain.ECOM;
using MelveDex.Domain.ECOM.Wallets;
using MelveDex.Domain.ECOM.Wallets.ApplePay;
using MelveDex.Domain.ECOM.Wallets.GooglePay;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Rapyd.JsonRequests;
using MelveDex.Plugin.Rapyd.JsonRequests.ApplePay;
using MelveDex.Plugin.Rapyd.JsonRequests.GooglePay;
using MelveDex.Plugin.Rapyd.JsonResponses;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Security.Cryptography;
using System.Text;
using CheckoutRequest = MelveDex.Domain.ECOM.CheckoutRequest;
using RefundRequest = MelveDex.Domain.ECOM.RefundRequest;

namespace MelveDex.Plugin.Rapyd
{
    internal class RequestHandler
    {
        /// <summary>
        /// Source of the redirect URL, country, credentials and skip-authorization flag. It is read
        /// on every build, so changed settings apply to the next request.
        /// </summary>
        private ISettingsService ss;
        private readonly PluginLogger _pluginLogger;

        public RequestHandler(ISettingsService ss, PluginLogger pluginLogger)
        {
            this.ss = ss;
            _pluginLogger = pluginLogger;
        }

        public RestRequest CreateCustomer(Customer customer)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateCustomer");
            // Only the customer's name is copied into the body.
            var body = new CustomerRequest() { Name = customer.Name };

            var json = JsonConvert.SerializeObject(body);
            return AddDefaultValues("customers", Method.POST, json);
        }

        public RestRequest CreateCardToken(CustomerResponse customer)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateCardToken");
            var createCardTokenrequest = new CardTokenRequest();

            // One configured redirect URL is used for both the cancel and complete pages of the
            // hosted card form.
            var successUrl = ss.GetValueString(SettingType.RedirectUrl);
            // The country is upper-cased before sending, so a setting of gb becomes GB.
            var countryCode = ss.GetValueString(SettingType.Country).ToUpper();

            // Links the hosted form to the customer id returned by the create-customer call.
            createCardTokenrequest.Customer = customer.Data.Id;
            createCardTokenrequest.Country = countryCode;
            createCardTokenrequest.CancelUrl = successUrl;
            createCardTokenrequest.CompleteUrl = successUrl;

            var json = JsonConvert.SerializeObject(createCardTokenrequest);

            return AddDefaultValues("hosted/collect/card", Method.POST, json);
        }

        public RestRequest CreateCheckout(CheckoutRequest checkoutRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateCheckout");
            // Wallet tender types go to their own builders before any card fields are read. Every
            // other tender type is treated as a saved card token.
            if (checkoutRequest.TenderType == TenderType.ApplePay)
            {
                return CreateApplePayCheckout(checkoutRequest);
            }
            else if(checkoutRequest.TenderType == TenderType.GooglePay)
            {
                return CreateGooglePayCheckout(checkoutRequest);
            }

            // All four redirect fields (cancel, error, complete payment and complete checkout) get
            // this same URL.
            var successUrl = ss.GetValueString(SettingType.RedirectUrl);

            var createCheckoutrequest = new JsonRequests.CheckoutRequest();

            createCheckoutrequest.Amount = checkoutRequest.Amount;
            createCheckoutrequest.Currency = checkoutRequest.CurrencyCode.ToString();
            createCheckoutrequest.CancelCheckoutUrl = successUrl;
            createCheckoutrequest.ErrorPaymentUrl = successUrl;
            createCheckoutrequest.CompletePaymentUrl = successUrl;
            createCheckoutrequest.CompleteCheckoutUrl = successUrl;
            // For card tenders, the checkout's card token is sent directly as the payment method.
            createCheckoutrequest.PaymentMethod = checkoutRequest.CardToken;
            // When the skip-authorization setting is on, the payment is marked unscheduled.
            // Otherwise InitiationType is left unset.
            if(ss.GetValueBool(SettingType.SkipAuthorization))
            {
                createCheckoutrequest.InitiationType = "unscheduled";
            }
            // The converter writes a whole amount such as 25.00 as 25, so both the body and the
            // signature computed from it carry the integer form.
            var json = JsonConvert.SerializeObject(createCheckoutrequest, new DecimalJsonConverter());

            return AddDefaultValues("payments", Method.POST, json);
        }

        public RestRequest CreateRefund(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateRefund");
            // Only the original payment's transaction id goes into the refund body.
            var createRefundrequest = new JsonRequests.RefundRequest() { payment = refundRequest.Payment.TransactionID };

            var json = JsonConvert.SerializeObject(createRefundrequest, new DecimalJsonConverter());

            return AddDefaultValues("refunds", Method.POST, json);
        }

        private RestRequest CreateApplePayCheckout(CheckoutRequest checkoutRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateApplePayCheckout");
            ApplePayToken applePayToken;
            // The wallet token arrives as JSON text in CardToken. A parse failure becomes a
            // request-argument error that carries the parser's exception.
            try {
                applePayToken = JsonConvert.DeserializeObject<ApplePayToken>(checkoutRequest.CardToken);
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse ApplePay token: " + e);
                throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "Apple Pay token is incorrect", e);
            }

            // Here the country comes from settings, unlike the Google Pay path, which takes it
            // from the token.
            var countryCode = ss.GetValueString(SettingType.Country).ToUpper();

            var applePayCheckoutRequest = new ApplePayCheckoutRequest();

            applePayCheckoutRequest.Amount = checkoutRequest.Amount;
            applePayCheckoutRequest.Currency = checkoutRequest.CurrencyCode.ToString();
            applePayCheckoutRequest.Description = "Transaction with Apple Pay digital wallet";
            applePayCheckoutRequest.PaymentMethod = new JsonRequests.ApplePay.PaymentMethod();
            // The type is country_network_card in lower case, so country GB and network Visa give
            // gb_visa_card.
            applePayCheckoutRequest.PaymentMethod.Type = countryCode.ToLower() + "_" + applePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethod.Network.ToLower() + "_card";
            applePayCheckoutRequest.PaymentMethod.DigitalWallet = new JsonRequests.ApplePay.DigitalWallet();
            applePayCheckoutRequest.PaymentMethod.DigitalWallet.Type = "apple_pay";
            // The nested token is rebuilt field by field from the parsed token. The payment-data
            // version is the fixed literal shown, not a value read from the token.
            applePayCheckoutRequest.PaymentMethod.DigitalWallet.Details = new JsonRequests.ApplePay.Details() { Token = new JsonRequests.ApplePay.Token()
                        { PaymentData = new JsonRequests.ApplePay.PaymentData() 
                            {
                                Version = "EC_v1",
                                Data = applePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentData.Data,
                                Signature = applePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentData.Signature,
                                Header = new JsonRequests.ApplePay.Header() 
                                {
                                    EphemeralPublicKey = applePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentData.Header.EphemeralPublicKey,
                                    PublicKeyHash = applePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentData.Header.PublicKeyHash,
                                    TransactionId = applePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentData.Header.TransactionId,
                                }
                            },
                            TransactionIdentifier = applePayToken.PaymentMethod.DigitalWallet.Details.Token.TransactionIdentifier,
                            PaymentMethod = new JsonRequests.ApplePay.PaymentMethod2() {
                                DisplayName = applePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethod.DisplayName,
                                Network = applePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethod.Network,
                                Type = applePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethod.Type,
                            }
                        }
                    };

            var json = JsonConvert.SerializeObject(applePayCheckoutRequest, new DecimalJsonConverter());

            return AddDefaultValues("payments", Method.POST, json);
        }

        private RestRequest CreateGooglePayCheckout(CheckoutRequest checkoutRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateGooglePayCheckout");
            GooglePayToken googlePayToken;
            // Same parse-and-rethrow rule as the Apple Pay path.
            try {
                googlePayToken = JsonConvert.DeserializeObject<GooglePayToken>(checkoutRequest.CardToken);
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse GooglePay token: " + e);
                throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "Google Pay token is incorrect", e);
            }

            var googlePayCheckoutRequest = new GooglePayCheckoutRequest();

            googlePayCheckoutRequest.Amount = checkoutRequest.Amount;
            googlePayCheckoutRequest.Currency = checkoutRequest.CurrencyCode.ToString();
            // The token's country is sent as it is and also feeds the method type below.
            googlePayCheckoutRequest.Country = googlePayToken.Country;
            googlePayCheckoutRequest.PaymentMethod = new JsonRequests.GooglePay.PaymentMethod();
            // The type is country_network_methodtype in lower case, so token country US, network
            // VISA and method type CARD give us_visa_card.
            googlePayCheckoutRequest.PaymentMethod.Type = googlePayToken.Country.ToLower() + "_" + googlePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethodData.Info.CardNetwork.ToLower() + "_" + googlePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethodData.Type.ToLower();
            googlePayCheckoutRequest.PaymentMethod.DigitalWallet = new JsonRequests.GooglePay.DigitalWallet();
            googlePayCheckoutRequest.PaymentMethod.DigitalWallet.Type = "google_pay";
            // The API version is fixed at 2.0 in the body. The remaining token fields are copied
            // across from the parsed token.
            googlePayCheckoutRequest.PaymentMethod.DigitalWallet.Details = new JsonRequests.GooglePay.Details() { 
                        Token = new JsonRequests.GooglePay.Token() { 
                            ApiVersionMinor = 0,
                            ApiVersion = 2,
                            PaymentMethodData = new JsonRequests.GooglePay.PaymentMethodData() {
                                Description = googlePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethodData.Description,
                                TokenizationData = new JsonRequests.GooglePay.TokenizationData() {
                                    Type = googlePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethodData.TokenizationData.Type,
                                    Token = googlePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethodData.TokenizationData.Token,
                                },
                                Type = googlePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethodData.Type,
                                Info = new JsonRequests.GooglePay.Info() {
                                    CardNetwork = googlePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethodData.Info.CardNetwork,
                                    CardDetails = googlePayToken.PaymentMethod.DigitalWallet.Details.Token.PaymentMethodData.Info.CardDetails,
                                },
                            }
                        }
                    };

            var json = JsonConvert.SerializeObject(googlePayCheckoutRequest, new DecimalJsonConverter());

            return AddDefaultValues("payments", Method.POST, json);
        }

        public RestRequest CreateGetTransaction(string transactionId)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CreateGetTransaction");
            // The transaction id becomes the last path segment, e.g. payments/abc. The empty body
            // means nothing is attached and the signature covers no body.
            return AddDefaultValues("payments/" + transactionId, Method.GET, string.Empty);
        }

        public RestRequest GetCountries()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetCountries");
            // EAManagement sends this request to test whether the service answers with OK.
            return AddDefaultValues("data/countries", Method.GET, "");
        }

        private RestRequest AddDefaultValues(string resource, Method method, string body)
        {
            // Every resource sits under /v1/, and this full path, not just the resource, is what
            // gets signed.
            var fullResource = "/v1/" + resource;
            _pluginLogger.Log(LoggingLevel.INFO, method.ToString() + ": " + fullResource);
            RestRequest request = new RestRequest(fullResource, method);

            // Eight random bytes give a 16-character lowercase hex salt.
            var salt = GenerateRandomString(8);
            // DateTimeOffset applies the local offset, so the value is seconds since the Unix
            // epoch in UTC, whatever the machine's time zone.
            var timestamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds().ToString();
            // The UserName and Password settings hold the access key and the secret key. The
            // secret key feeds the HMAC and is not added as a header.
            var accessKey = ss.GetValueString(SettingType.UserName);
            var secretKey = ss.GetValueString(SettingType.Password);
            // The signature covers exactly the body string attached below, so that string must not
            // change after this point.
            var signature = GetSignature(method.ToString().ToLower(), fullResource, salt, timestamp, accessKey, secretKey, body);

            // GET builders pass an empty body, so no JSON body is attached for them.
            if(!string.IsNullOrEmpty(body))
            {
                request.AddJsonBody(body);
            }

            // The length is the string's character count, e.g. 0 for a GET.
            request.AddHeader("Content-Length", body.Length.ToString());
            request.AddHeader("signature", signature);
            request.AddHeader("Content-type", "application/json");
            request.AddHeader("access_key", accessKey);
            request.AddHeader("salt", salt);
            request.AddHeader("timestamp", timestamp);
            return request;
        }

        private string GenerateRandomString(int size)
        {
            try {
                using (RandomNumberGenerator rng = new RNGCryptoServiceProvider()) {
                    // Each random byte becomes two hex digits, so 0x0A gives 0a.
                    var data = new byte[size];
                    rng.GetBytes(data);
                    return string.Concat(Array.ConvertAll(data, x => x.ToString("x2")));
                }
            } catch (Exception) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error generating salt");
                throw new EAException(EAException.EAErrorCode.Unknown, "Error generating salt");
            }
        }

        private string GetSignature(string method, string urlPath, string salt, string timestamp, string accessKey, string secretKey, string body)
        {
            try {
                var bodyString = string.Empty;

                // A null, empty, whitespace-only or {} body is signed as empty. Any other body is
                // signed exactly as given.
                if (!string.IsNullOrWhiteSpace(body)) 
                {
                    bodyString = body == "{}" ? "" : body;
                }

                // The order is method, path, salt, timestamp, access key, secret key, body, so a
                // country-list request signs get/v1/data/countries followed by salt, timestamp and
                // both keys. Any reordering changes the signature.
                var toSign = method.ToLower() + urlPath + salt + timestamp + accessKey + secretKey + bodyString;
                var encoding = new System.Text.UTF8Encoding();
                var keyByte = encoding.GetBytes(secretKey);
                var messageBytes = encoding.GetBytes(toSign);
                string signature = string.Empty;

                using (HMACSHA256 hmacsha256 = new HMACSHA256(keyByte)) {
                    // The digest is written as lowercase hex, and that hex text, not the raw
                    // digest, is UTF-8 encoded and Base64'd. A 32-byte digest gives 64 hex
                    // characters and an 88-character result.
                    string hash = string.Concat(Array.ConvertAll(hmacsha256.ComputeHash(messageBytes), x => x.ToString("x2")));
                    signature = Convert.ToBase64String(encoding.GetBytes(hash));
                }
                return signature;
            } catch (Exception) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error generating signature");
                throw new EAException(EAException.EAErrorCode.Authentication, "Error generating signature");
            }
        }
    }
}
