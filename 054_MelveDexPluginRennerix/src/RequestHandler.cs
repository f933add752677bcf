using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using RestSharp;
using System;
using System.Text;
using Newtonsoft.Json;
using MelveDex.Core;
using Requests = MelveDex.Plugin.Rennerix.Requests;

namespace MelveDex.Plugin.Rennerix
{
    /// <summary>
    /// The RequestHandler class handles the various request and responses sent between the POS and the API.
    /// </summary>
    /// <remarks>
    /// Detailed descriptions can be found within the <see href="https://developer.rennerix.com/reference/pos-linking">Rennerix POS Linking API Reference Guide.</see>
    /// </remarks>
    internal class RequestHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;
        private readonly string _clientId = "YOUR_CLIENT_ID";
        private readonly string _clientSecret = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// Initializes an instance of the <see cref="RequestHandler"/> class.
        /// </summary>
        /// <param name="eam">The <see cref="EAManagement"/> object used to get settings and logging.</param>
        public RequestHandler(EAManagement eam)
        {
            _settingsService = eam.GetSettingsService();
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
            // The client credentials are settings; their defaults are the placeholders the code held.
            _clientId = _settingsService.GetValueString(SettingType.ApplicationID);
            _clientSecret = _settingsService.GetValueString(SettingType.ApiSecret);
        }

        /// <summary>
        /// Creates a RestRequest object to process the verification process with the API.
        /// </summary>
        /// <returns>A tuple containing the RestRequest and RestClient for the API request.</returns>
        public (RestRequest, RestClient) Verification()
        {
            // Validate to ensure all necessary fields are supplied from the Common Browser
            CheckSettings();

            //Creates the url to communicate with
            RequestUrl url = new RequestUrl(_settingsService);

            //Creates a client to send REST requests to a certain endpoint 
            RestClient client = new RestClient(url.AuthEndpoint);

            //Creates a request to send method Post to the specified endpoint
            RestRequest request = new RestRequest(url.Login, Method.POST);

            //Creates a login request object
            Requests.Login code = new Requests.Login();

            //Add's the header and sets the body for the request
            request.AddHeader("content-type", "application/x-www-form-urlencoded");
            code.ClientId = _clientId;
            code.ClientSecret = _clientSecret;
            // The form body is built by plain string joining. The client id and secret go in as
            // they are, so they must not contain '&' or '='.
            request.AddParameter("application/x-www-form-urlencoded", "client_id=" + code.ClientId + "&client_secret=" + code.ClientSecret, ParameterType.RequestBody);

            return (request, client);
        }

        /// <summary>
        /// Creates a RestRequest object that checks the JWT access token
        /// </summary>
        /// <param name="deviceCode">The unique device code necessary for the request.</param>
        /// <returns>A tuple containing the RestRequest and RestClient for the API request.</returns>
        public (RestRequest, RestClient) Authentication(string deviceCode)
        {
            // Validate to ensure all necessary fields are supplied from the Common Browser
            CheckSettings();

            //Creates the url to communicate with
            RequestUrl url = new RequestUrl(_settingsService);

            //Creates a client to send REST requests to a certain endpoint 
            RestClient client = new RestClient(url.AuthEndpoint);

            //Creates a request to send method Post to the specified endpoint
            RestRequest request = new RestRequest(url.Authentication, Method.POST);

            //Creates an authentication request object
            Requests.Login code = new Requests.Login();

            //Add's the header and sets the body for the request
            request.AddHeader("content-type", "application/x-www-form-urlencoded");
            code.ClientId = _clientId;
            code.ClientSecret = _clientSecret;
            code.DeviceCode = deviceCode;
            // This is the OAuth device-code grant type. It asks for a token in exchange for the
            // device code returned by the login request.
            code.GrantType = "urn:ietf:params:oauth:grant-type:device_code";
            request.AddParameter("application/x-www-form-urlencoded", "grant_type=" + code.GrantType + "&device_code=" + code.DeviceCode + "&client_id=" + code.ClientId + "&client_secret=" + code.ClientSecret, ParameterType.RequestBody);

            _pluginLogger.Log(LoggingLevel.INFO, code.ToString());
            return (request, client);
        }

        /// <summary>
        /// Creates a RestRequest object to request a new access token using a refresh token.
        /// </summary>
        /// <param name="refreshToken">The refresh token used to get a new access token.</param>
        /// <returns>A tuple containing the RestRequest and RestClient for the API request.</returns>
        /// <exception cref="EAException">Thrown when the request fails due to empty settings.</exception>
        public (RestRequest, RestClient) RefreshToken(string refreshToken)
        {
            // Validate to ensure all necessary fields are supplied from the Common Browser
            CheckSettings();

            RequestUrl url = new RequestUrl(_settingsService);
            RestClient client = new RestClient(url.AuthEndpoint);
            RestRequest request = new RestRequest(url.Authentication, Method.POST);
            Requests.Login code = new Requests.Login();
            
            code.ClientId = _clientId;
            code.ClientSecret = _clientSecret;
            code.GrantType = "refresh_token";
            // For a refresh, the client credentials go in an HTTP Basic header as base64 of
            // "id:secret", not in the body as in Verification and Authentication.
            var basicAuthValue = code.ClientId + ":" + code.ClientSecret;

            //Converts the basic auth values to base64
            var base64Auth = Convert.ToBase64String(Encoding.ASCII.GetBytes(basicAuthValue));

            request.AddHeader("content-type", "application/x-www-form-urlencoded");
            request.AddHeader("Authorization", "Basic " + base64Auth);
            // The refresh token is joined into the form body as it is, with no URL encoding.
            request.AddParameter("application/x-www-form-urlencoded", "refresh_token=" + refreshToken + "&grant_type=" + code.GrantType, ParameterType.RequestBody);

            return (request, client);
        }

        /// <summary>
        /// Creates a RestRequest object to send a GET request to Rennerix with the relevant headers.
        /// </summary>
        /// <param name="resource">The API endpoint to send the request to.</param>
        /// <returns>A tuple containing the RestRequest and RestClient for the API request.</returns>
        /// <exception cref="EAException">Thrown if the setup fails due to empty settings.</exception>
        public (RestRequest, RestClient) RennerixGetRequest(string resource)
        {
            CheckSettings();
            // If no token has been stored, this is an empty string and the header becomes just
            // "Bearer ".
            var jwtAccess = _eam.KeyValueStoreService.GetString("rennerixAccessToken", "");

            RequestUrl url = new RequestUrl(_settingsService);
            RestClient client = new RestClient(url.Endpoint);
            RestRequest request = new RestRequest(resource, Method.GET);

            request.AddHeader("content-type", "application/json");
            request.AddHeader("Authorization", "Bearer " + jwtAccess);
            return (request, client);
        }

        /// <summary>
        /// Creates a StartTransaction object based on the PurchaseRequest.
        /// </summary>
        /// <param name="lsRequest">The PurchaseRequest object used to get the relevant data.</param>
        /// <returns>A StartTransaction object.</returns>
        /// <exception cref="EAException">Thrown when a supplied amount is negative or too large.</exception>
        public StartTransaction CreatePurchaseRequest(Domain.EFT.PurchaseRequest lsRequest)
        {
            // Validation runs before the object is built, so an amount that is rejected never
            // reaches a request.
            ValidateAmount(lsRequest.AmountBreakdown);

            StartTransaction request = new StartTransaction
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TransactionType = "SALE",
                MerchantReference = lsRequest.TransactionId,
                RequestedAmount = new RequestedAmount
                {
                    Amount = (int)lsRequest.AmountBreakdown.TotalAmount,
                    Currency = lsRequest.AmountBreakdown.CurrencyCode.ToString(),
                    Tip = (int)lsRequest.AmountBreakdown.TipAmount
                }
            };
            return request;
        }

        /// <summary>
        /// Creates a <see cref="Refund"/> object to use in the refund transaction.
        /// </summary>
        /// <param name="lsRequest">The <see cref="Domain.EFT.RefundRequest"/> object containing the refund details.</param>
        /// <returns>A <see cref="Refund"/> object containing the refund data.</returns>
        /// <exception cref="EAException">Thrown when a supplied amount is negative or too large.</exception>
        public Refund StartRefundTransaction(Domain.EFT.RefundRequest lsRequest)
        {
            ValidateAmount(lsRequest.AmountBreakdown);

            Refund request = new Refund
            {
                Amount = (int)lsRequest.AmountBreakdown.TotalAmount,
                GatewayPaymentId = lsRequest.OriginalIds.EFTTransactionId,
            };
            return request;
        }

        /// <summary>
        /// Creates a VoidTransaction object to start a void transaction.
        /// </summary>
        /// <returns>A VoidTransaction object with a status of cancelling.</returns>
        public VoidTransaction StartVoidRequest()
        {
            VoidTransaction request = new VoidTransaction
            {
                Status = "CANCELLING"
            };
            return request;
        }

        /// <summary>
        /// Creates a RestRequest for retrieving a list of transactions from Rennerix.
        /// </summary>
        /// <param name="resource">The API endpoint for retrieving the list.</param>
        /// <returns>A tuple containing the RestRequest and RestClient for the API request.</returns>
        /// <exception cref="EAException">Thrown when the configuration settings are missing.</exception>
        public (RestRequest, RestClient) RetrieveListRequest(string resource)
        {
            // Validate to ensure all necessary fields are supplied from the Common Browser
            CheckSettings();
            var jwtAccess = _eam.KeyValueStoreService.GetString("rennerixAccessToken", "");

            RequestUrl url = new RequestUrl(_settingsService);
            RestClient client = new RestClient(url.Endpoint);
            RestRequest request = new RestRequest(resource, Method.GET);

            RetrieveList requestBody = new RetrieveList();

            requestBody.StoreId = _settingsService.GetValueString(SettingType.MerchantID);
            requestBody.Status = "SUCCESSFUL";
            // Asking for status SUCCESSFUL with a limit of 1 returns at most one transaction for
            // the store.
            requestBody.Limit = 1;


            request.AddHeader("content-type", "application/json");
            request.AddHeader("Authorization", "Bearer " + jwtAccess);
            // These are sent as query-string parameters, not as a JSON body, so the JsonProperty
            // names on RetrieveList are not used here.
            request.AddParameter("store_id", requestBody.StoreId, ParameterType.QueryString);
            request.AddParameter("status", requestBody.Status, ParameterType.QueryString);
            request.AddParameter("limit", requestBody.Limit, ParameterType.QueryString);
            return (request, client);

        }

        /// <summary>
        /// This is the general builder for API calls that use the stored bearer token. When
        /// requestBody is null, the request has no body.
        /// </summary>
        public (RestRequest, RestClient) CreateRequest(string resource, Method method, object? requestBody = default)
        {
            // Validate to ensure all necessary fields are supplied from the Common Browser
            CheckSettings();
            var jwtAccess = _eam.KeyValueStoreService.GetString("rennerixAccessToken", "");

            RequestUrl url = new RequestUrl(_settingsService);
            RestClient client = new RestClient(url.Endpoint);
            RestRequest request = new RestRequest(resource, method);

            request.AddHeader("content-type", "application/json");
            request.AddHeader("Authorization", "Bearer " + jwtAccess);

            if (requestBody != null)
            {
                // The body is serialized here with Newtonsoft so the JsonProperty names apply. It
                // is logged in full before it is sent.
                var json = JsonConvert.SerializeObject(requestBody);
                _pluginLogger.Log(LoggingLevel.INFO, json);
                request.AddJsonBody(json);
            }

            return (request, client);
        }

        /// <summary>
        /// Checks the settings and throws an exception if any of the required settings are empty.
        /// </summary>
        /// <exception cref="EAException">Thrown when any of the required settings are empty.</exception>
        private void CheckSettings()
        {
            // The checks run in this order and the first empty value throws. Store and terminal
            // ids are required even for the sign-in requests.
            string clientId = _clientId;
            string clientSecret = _clientSecret;
            string authEndpoint = _settingsService.GetValueString(SettingType.HttpEndpoint);
            string apiEndpoint = _settingsService.GetValueString(SettingType.Endpoint);
            string storeId = _settingsService.GetValueString(SettingType.MerchantID);
            string terminalId = _settingsService.GetValueString(SettingType.TerminalID);

            if (string.IsNullOrEmpty(clientId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Client ID is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Client ID is empty, please check your settings");
            }

            if (string.IsNullOrEmpty(clientSecret))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Client Secret is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Client Secret is empty, please check your settings");
            }

            if (string.IsNullOrEmpty(authEndpoint))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Authentication Endpoint is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Auth Endpoint is empty please check your settings");
            }

            if(string.IsNullOrEmpty(apiEndpoint))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "API Endpoint is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "API Endpoint is empty please check your settings");
            }

            if (string.IsNullOrEmpty(storeId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Store ID is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Store ID is empty please check your settings");
            }

            if (string.IsNullOrEmpty(terminalId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Terminal ID is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Terminal ID is empty please check your settings");
            }
        }
        /// <summary>
        /// Validation for amounts that are negative or exceed the unsigned integer range
        /// </summary>
        /// <param name="amountBreakdown">Object that holds amount information.</param>
        /// <exception cref="EAException">Thrown when an amount is negative or too large.</exception>
        private void ValidateAmount(Domain.EFT.AmountBreakdown amountBreakdown)
        {
            // Cashback is checked too, although neither request built here sends it. A negative or
            // too-large cashback still rejects the sale or refund.
            AmountService.ValidateAmountNotNegative(Domain.EFT.ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountExceedingUIntValue(Domain.EFT.ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountNotNegative(Domain.EFT.ParamName.TipAmount, amountBreakdown.TipAmount);
            AmountService.ValidateAmountExceedingUIntValue(Domain.EFT.ParamName.TipAmount, amountBreakdown.TipAmount);
            AmountService.ValidateAmountNotNegative(Domain.EFT.ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
            AmountService.ValidateAmountExceedingUIntValue(Domain.EFT.ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
        }
    }
}
