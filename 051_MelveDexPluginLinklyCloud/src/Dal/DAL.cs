/*
 * Sends the plugin's HTTP calls to the cloud payment service and returns the raw response bodies.
 * Pairing and token requests go through an authentication client. Transaction, status, reprint and
 * settlement requests go through an API client, under a session path and with a bearer token. Both
 * clients are built once in the constructor from the endpoint settings; later reads only warn if
 * the configured endpoint has since changed. A transaction reply of 202, 408 or 5xx switches to
 * polling the status request with growing delays for about three minutes, and the last failed
 * poll's status supplies the error text. Bodies are logged only after sensitive JSON fields are
 * masked.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Linkly.Cloud.Dal
{
    /// <summary>
    /// One instance holds one authentication client and one API client, and each request method
    /// writes headers onto the shared client's default headers before sending, so those headers
    /// persist across later calls on the same instance.
    /// </summary>
    internal class DAL
    {
        /// <summary>
        /// Read again on every request, so request URIs follow the current setting even though each
        /// client's BaseAddress stays as it was at construction.
        /// </summary>
        private readonly SettingsService settingsService;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Set only by a status poll that fails without throwing, then read to build the error once
        /// recovery polling runs out.
        /// </summary>
        private string httpStatusCode;
        private string httpStatusMessage;

        /// <summary>
        /// Compares the client's fixed BaseAddress with the current HttpEndpoint setting; a
        /// mismatch is only logged and the old client is still returned. Building the Uri throws if
        /// the setting is not an absolute URI.
        /// </summary>
        private HttpClient authClient
        {
            get
            {
                if (authClientProperty.BaseAddress != new Uri(settingsService.GetValueString(SettingType.HttpEndpoint)))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Authentication endpoint change deteceted, pairing is required to apply changes.");
                }
                return authClientProperty;
            }
            set
            {
                authClientProperty = value;
            }
        }

        /// <summary>
        /// Same check as the authentication client, but against the Endpoint setting used for
        /// session requests.
        /// </summary>
        private HttpClient apiClient
        {
            get
            {
                if (apiClientProperty.BaseAddress != new Uri(settingsService.GetValueString(SettingType.Endpoint)))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Transaction endpoint change deteceted, pairing is required to apply changes.");
                }
                return apiClientProperty;
            }
            set
            {
                apiClientProperty = value;
            }
        }

        private HttpClient authClientProperty;
        private HttpClient apiClientProperty;
        /// <summary>
        /// Used only to clear the stored API token when a transaction gets a 401.
        /// </summary>
        private KeyValueStoreService keyValueStore;

        /// <summary>
        /// A null management object is logged as fatal and rejected with an EAException. Otherwise
        /// the clients are built from eaManagement.settingsService, while the later endpoint checks
        /// use the service returned by GetSettingsService().
        /// </summary>
        public DAL(EAManagement eaManagement, PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;

            if (eaManagement != null)
            {
                authClient = new HttpClient
                {
                    BaseAddress = new Uri(eaManagement.settingsService.GetValueString(SettingType.HttpEndpoint))
                };

                apiClient = new HttpClient
                {
                    BaseAddress = new Uri(eaManagement.settingsService.GetValueString(SettingType.Endpoint))
                };

                // A direct cast, so a settings service of any other type throws
                // InvalidCastException here.
                settingsService = (SettingsService)eaManagement.GetSettingsService();
                keyValueStore = eaManagement.keyValueStoreService;
            }
            else
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Unknown EA management");
                throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unknown EA management");
            }
        }

        /// <summary>
        /// Posts the pairing JSON to pairing/cloudpos under HttpEndpoint and returns the body
        /// unchanged. A non-success status is reported as PairingError with the reason phrase.
        /// EngineException is rethrown as is, HttpRequestException becomes PairingError, and
        /// anything else becomes Unknown.
        /// </summary>
        public async Task<string> ProcessPairRequestAsync(string request)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ProcessPairRequestAsync()");
            // This masking runs before the try, so a request that is not a JSON object throws a
            // JSON parse exception straight to the caller, unwrapped.
            _pluginLogger.Log(LoggingLevel.DEBUG, $"POST request: \r\n {MaskSensitiveData(request)}");
            try
            {
                authClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var content = new StringContent(request, Encoding.UTF8, "application/json");
                var requestUri = new Uri(new Uri(settingsService.GetValueString(SettingType.HttpEndpoint)), "pairing/cloudpos");
                var response = await authClient.PostAsync(requestUri, content);

                string responseBody;

                if (response != null && response.IsSuccessStatusCode)
                {
                    responseBody = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.FATAL, $"Pair error ReasonPhrase: {response.ReasonPhrase}");
                    throw new EAException(EAException.EAErrorCode.PairingError, $"Could not pair with the terminal: {response.ReasonPhrase}");
                }

                _pluginLogger.Log(LoggingLevel.DEBUG, $"POST response: \r\n {MaskSensitiveData(responseBody)}");
                return responseBody;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (HttpRequestException ex)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"ProcessPairRequestAsync exception: {ex}");
                throw new EAException(EAException.EAErrorCode.PairingError, "Could not pair with the terminal", ex);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"ProcessPairRequestAsync exception: {ex}");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not pair with the terminal", ex);
            }
        }

        /// <summary>
        /// Posts to tokens/cloudpos under HttpEndpoint. A non-success status throws EFTException
        /// HostConnection, HttpRequestException becomes EAException
        /// CouldNotConnectWithHostThroughTerminal, and other failures become EFTException Unknown.
        /// </summary>
        public async Task<string> ProcessTokenRequestAsync(string request)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ProcessTokenRequestAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"POST request: \r\n {MaskSensitiveData(request)}");
            try
            {
                authClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var content = new StringContent(request, Encoding.UTF8, "application/json");
                var requestUri = new Uri(new Uri(settingsService.GetValueString(SettingType.HttpEndpoint)), "tokens/cloudpos");
                var response = await authClient.PostAsync(requestUri, content);

                string responseBody;

                if (response != null && response.IsSuccessStatusCode)
                {
                    responseBody = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.FATAL, $"ProcessTokenRequestAsync error ReasonPhrase: {response.ReasonPhrase}");
                    throw new EFTException(EFTException.EFTErrorCode.HostConnection, $"Could not get token: {response.ReasonPhrase}");
                }

                _pluginLogger.Log(LoggingLevel.DEBUG, $"POST response: \r\n {MaskSensitiveData(responseBody)}");
                return responseBody;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (HttpRequestException ex)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"ProcessTokenRequestAsync exception: {ex}");
                throw new EAException(EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal, "Could not get token", ex);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"ProcessTokenRequestAsync exception: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get token", ex);
            }
        }

        /// <summary>
        /// Returns the body for a finished transaction, or the literal string "401" after clearing
        /// the stored token, which callers must check for. The 202, 408 and 5xx replies go into
        /// status polling, and every other status throws UnableToProcessRequest.
        /// </summary>
        public async Task<string> ProcessTransactionRequestAsync(string request, string sessionId, string token)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ProcessTransactionRequestAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"POST request: \r\n {MaskSensitiveData(request)}");
            try
            {
                apiClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Setting Authorization on the default headers means the token stays on the client
                // for every later call until another method overwrites it.
                apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var content = new StringContent(request, Encoding.UTF8, "application/json");
                var uri = settingsService.GetValueString(SettingType.Endpoint) + "sessions/" + sessionId + "/transaction";
                var response = await apiClient.PostAsync(uri, content);

                string responseBody = string.Empty;

                // 202 is kept out of the success branch because an accepted but unfinished
                // transaction has no final body yet and must be polled for.
                if (response != null && response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Accepted)
                {
                    responseBody = await response.Content.ReadAsStringAsync();
                }
                else if (EnterRecoveryMode((int)response.StatusCode))
                {
                    _pluginLogger.Log(LoggingLevel.DEBUG, $"Recovery mode started: \r\n {DateTime.Now.ToString()}");
                    // Polling stops being started once this deadline, 180 seconds from now, has
                    // passed.
                    var recoveryEndTime = DateTime.Now.AddSeconds(180);
                    int delayInSecond = 0;

                    // The delays go 0, 1000, 2000, 4000 ms and keep doubling. With quick replies,
                    // polls land near 0, 1, 3, 7, 15, 31, 63 and 127 s. Because the deadline is
                    // checked before the wait, one last poll comes near 255 s.
                    while (string.IsNullOrEmpty(responseBody) && DateTime.Now < recoveryEndTime)
                    {
                        await Task.Delay(delayInSecond);

                        if (delayInSecond == 0)
                        {
                            delayInSecond = 1000;
                        }
                        else
                        {
                            delayInSecond *= 2;
                        }

                        // Passing false makes a failed status poll return an empty string and
                        // record its code instead of throwing, so the loop keeps going. Transport
                        // errors during a poll still throw and end recovery.
                        responseBody = await ProcessTransactionStatusRequestAsync(sessionId, token, false);
                    }

                    // Still empty after the deadline: the error text comes from the status fields
                    // set by the last failed poll.
                    if (string.IsNullOrEmpty(responseBody))
                    {
                        _pluginLogger.Log(LoggingLevel.FATAL, $"{httpStatusCode} {httpStatusMessage}");
                        throw new EFTException(EFTException.EFTErrorCode.Unknown, $"{httpStatusCode} {httpStatusMessage}");
                    }
                }
                else
                {
                    // A 401 is not in the recovery set, so it lands here. Clearing the stored
                    // token and returning a sentinel lets the caller fetch a new token and retry.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Unauthorized token");
                        // reset the token so that in next request will request a new one
                        keyValueStore.AddOrUpdateString(SettingType.ApiToken.ToString(), string.Empty);

                        return "401";
                    }

                    // Code and name are joined with no space, so a 400 reads "400BadRequest".
                    _pluginLogger.Log(LoggingLevel.FATAL, $"Failed while processing transaction request: {((int)response.StatusCode).ToString() + response.StatusCode.ToString()}");
                    throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, $"Failed while processing transaction request: {((int)response.StatusCode).ToString() + response.StatusCode.ToString()}");
                }

                _pluginLogger.Log(LoggingLevel.DEBUG, $"POST response: \r\n {MaskSensitiveData(responseBody)}");
                return responseBody;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (HttpRequestException ex)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"ProcessTokenRequestAsync exception: {ex}");
                throw new EAException(EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal, "Failed while processing transaction request", ex);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"ProcessTokenRequestAsync exception: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Failed while processing transaction request", ex);
            }
        }

        /// <summary>
        /// The throwException flag chooses between throwing on a failed status and returning an
        /// empty string with the code and name saved in the shared fields for the recovery loop.
        /// </summary>
        public async Task<string> ProcessTransactionStatusRequestAsync(string sessionId, string token, bool throwException)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ProcessTransactionStatusRequestAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"GET request: \r\n{sessionId}");

            try
            {
                apiClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var content = new StringContent("", Encoding.UTF8, "application/json");
                // Same session path as the transaction POST, but this time built as a Uri;
                // Endpoint must still end with a slash.
                var requestUri = new Uri(settingsService.GetValueString(SettingType.Endpoint) + "sessions/" + sessionId + "/transaction");
                var response = await apiClient.GetAsync(requestUri);

                string responseBody;

                if (response != null && response.IsSuccessStatusCode)
                {
                    responseBody = await response.Content.ReadAsStringAsync();
                }
                else if (!throwException)
                {
                    // These two fields are the only route by which a failed poll's status reaches
                    // the transaction error message.
                    httpStatusCode = ((int)response.StatusCode).ToString();
                    httpStatusMessage = response.StatusCode.ToString();
                    responseBody = string.Empty;
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.FATAL, $"ProcessTransactionStatusRequestAsync exception: {(int)response.StatusCode} " + response.StatusCode.ToString());
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, $"Failed while processing transaction status: {(int)response.StatusCode} " + response.StatusCode.ToString());
                }

                _pluginLogger.Log(LoggingLevel.DEBUG, $"GET response: \r\n {MaskSensitiveData(responseBody)}");
                return responseBody;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any failure other than an EngineException, including transport and masking
                // errors, becomes EFTException Unknown.
                _pluginLogger.Log(LoggingLevel.FATAL, $"ProcessTransactionStatusRequestAsync exception: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, $"Failed while processing transaction status", ex);
            }
        }

        /// <summary>
        /// Posts to the session's reprintreceipt path. A non-success status throws PrintingError
        /// with the reason phrase. There is no separate HttpRequestException branch, so any other
        /// failure becomes EAException Unknown.
        /// </summary>
        public async Task<string> ProcessReprintRequestAsync(string request, string sessionId, string token)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ProcessReprintRequestAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"POST request: \r\n {MaskSensitiveData(request)}");
            try
            {
                apiClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var content = new StringContent(request, Encoding.UTF8, "application/json");
                // Joined as a string, so Endpoint needs its trailing slash here as well.
                var uri = settingsService.GetValueString(SettingType.Endpoint) + "sessions/" + sessionId + "/reprintreceipt";
                var response = await apiClient.PostAsync(uri, content);

                string responseBody;

                if (response != null && response.IsSuccessStatusCode)
                {
                    responseBody = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.FATAL, $"Failed when processing reprint request: " + response.ReasonPhrase);
                    throw new EAException(EAException.EAErrorCode.PrintingError, $"Failed when processing reprint request: " + response.ReasonPhrase);
                }

                _pluginLogger.Log(LoggingLevel.DEBUG, $"POST response: \r\n {MaskSensitiveData(responseBody)}");
                return responseBody;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"ProcessReprintRequestAsync exception: {ex}");
                throw new EAException(EAException.EAErrorCode.Unknown, $"Failed when processing reprint request", ex);
            }
        }

        /// <summary>
        /// Posts to the session's settlement path. A non-success status throws HostConnection with
        /// the code and name, for example "500 InternalServerError". Other failures become
        /// EFTException Unknown.
        /// </summary>
        public async Task<string> ProcessSettlementRequestAsync(string request, string sessionId, string token)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ProcessSettlementRequestAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"POST request: \r\n {MaskSensitiveData(request)}");
            try
            {
                apiClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var content = new StringContent(request, Encoding.UTF8, "application/json");
                var uri = settingsService.GetValueString(SettingType.Endpoint) + "sessions/" + sessionId + "/settlement";
                var response = await apiClient.PostAsync(uri, content);

                string responseBody;

                if (response != null && response.IsSuccessStatusCode)
                {
                    responseBody = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.FATAL, $"Failed when processing settlement request: " + ((int)response.StatusCode).ToString() + " " + response.StatusCode);
                    // The status is reported without polling: unlike transactions, settlement has
                    // no recovery mode.
                    throw new EFTException(EFTException.EFTErrorCode.HostConnection, "Failed when processing settlement request: " + ((int)response.StatusCode).ToString() + " " + response.StatusCode);
                }

                _pluginLogger.Log(LoggingLevel.DEBUG, $"POST response: \r\n {MaskSensitiveData(responseBody)}");
                return responseBody;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "ProcessSettlementRequestAsync exception: " + ex?.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, $"Failed when processing settlement request", ex);
            }
        }

        /// <summary>
        /// True for 202, 408 and every code from 500 to 599. For example, 503 triggers polling,
        /// while 404 and 401 go to the failure branch.
        /// </summary>
        private bool EnterRecoveryMode(int errorCode)
        {
            return errorCode == 202 || errorCode == 408 || (errorCode >= 500 && errorCode <= 599);
        }

        /// <summary>
        /// Null or empty input comes back unchanged. Any other input must be a JSON object, or
        /// JObject.Parse throws.
        /// </summary>
        private string MaskSensitiveData(string logString)
        {
            if (string.IsNullOrEmpty(logString))
            {
                return logString;
            }

            // Names are matched exactly and case-sensitively, so "Password" or "PAN" would be
            // logged in clear.
            var propsToMask = new HashSet<string> { "username", "password", "secret", "token", "AuthorizationHeader", "authCode", "pan" };
            var json = JObject.Parse(logString);

            // Descendants reaches every depth, including nested objects and objects inside arrays.
            // For example, {"card":{"pan":"x"}} is logged as {"card":{"pan":"****"}}.
            foreach (var prop in json.Descendants().OfType<JProperty>().Where(p => propsToMask.Contains(p.Name)))
            {
                prop.Value = "****";
            }

            // ToString re-serialises the object with indented formatting, so the logged body
            // differs in layout from what was sent or received.
            return json.ToString();
        }
    }
}
