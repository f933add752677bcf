/*
 * Runs the device-code sign-in, keeps the resulting access and refresh tokens in the key-value
 * store of the shared EAManagement, and checks that the configured store and terminal are known to
 * the service. Sign-in has three steps: AssignDeviceCodeAsync gets login details through
 * GetDeviceCodeAsync, then AssignTokenAsync exchanges the device code through
 * GetAuthenticationAsync. RefreshTokenAsync replaces both stored tokens from the stored refresh
 * token. CheckTerminalAsync checks the store before the terminal and refreshes the token at most
 * once. Each request builds its own RequestHandler, DAL and ResponseHandler, and every response
 * goes through UpdateConnectionStatus.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelveDex.Plugin.Rennerix.Responses;
using RestSharp;

namespace MelveDex.Plugin.Rennerix;

/// <summary>
/// Handles device-code sign-in, token storage and refresh, and checks that the configured store and
/// terminal exist. Tokens live in the key-value store under "rennerixAccessToken" and
/// "rennerixRefreshToken".
/// </summary>
internal class AuthenticationService : IAuthenticationService
{
    /// <summary>
    /// Shared source of the settings service and of the key-value store that holds both tokens.
    /// </summary>
    private readonly EAManagement _eam;
    private readonly PluginLogger _pluginLogger;
    private readonly ISettingsService _settingsService;

    public AuthenticationService(EAManagement eam, PluginLogger pluginLogger)
    {
        _eam = eam;
        _pluginLogger = pluginLogger;
        // Fetched once and reused for the merchant and terminal ids and for building request URLs.
        _settingsService = eam.GetSettingsService();
    }

    /// <summary>
    /// Ensure that the configured store id is valid
    /// </summary>
    /// <returns> A boolean which indicates if the store id is correct</returns>
    private async Task<bool> CheckStoreIdAsync()
    {
        // The MerchantID setting is the store id that must appear in the service's store list.
        var storeSettings = _settingsService.GetValueString(SettingType.MerchantID);

        var stores = await GetStoreList();
        // Only a 401 leads to a refresh, and the list is fetched again only if the refresh
        // succeeded. There is no further retry, so a second 401 ends in false at the status check
        // below.
        if (await CheckIfNeedToRefreshToken(stores))
        {
            stores = await GetStoreList();
        }

        // Returns before deserializing when there is no response or no content.
        if (stores?.Content == null)
        {
            return false;
        }

        // Any status other than 200 fails the check, including a 401 that persists after a
        // refresh.
        if (stores.StatusCode != HttpStatusCode.OK)
        {
            return false;
        }

        var result = JsonConvert.DeserializeObject<Stores>(stores.Content)!;
        // Exact, case-sensitive string match: a setting of "S1" matches only a store whose Id is
        // "S1".
        return result.storesDetailsList.Any(store => store.Id == storeSettings);
    }

    private async Task<IRestResponse> GetStoreList()
    {
        RequestHandler requestHandler = new RequestHandler(_eam);
        RequestUrl eanRequestUrls = new RequestUrl(_settingsService);
        ResponseHandler responseHandler = new ResponseHandler(_eam);
        var dal = new DAL(_eam);

        // Reports the connection status on every call, including a 401 call that is then retried.
        var (request, client) = requestHandler.RennerixGetRequest(eanRequestUrls.StoreEndpoint);
        var stores = await dal.ExecuteAsync(request, client);
        responseHandler.UpdateConnectionStatus(stores);
        return stores;
    }

    private async Task<bool> CheckIfNeedToRefreshToken(IRestResponse storeListResponse)
    {
        // The && short-circuits, so a refresh request is only sent when the status is
        // Unauthorized. Any other status returns false with no network call.
        return storeListResponse.StatusCode == HttpStatusCode.Unauthorized && await RefreshTokenAsync();
    }

    /// <summary>
    /// Ensure that the terminal ID is configured and is valid
    /// </summary>
    /// <returns> A boolean to indicate if the terminal id is listed for the configured store</returns>
    private async Task<bool> CheckTerminalIdAsync()
    {
        var requestHandler = new RequestHandler(_eam);
        var requestUrl = new RequestUrl(_settingsService);
        var responseHandler = new ResponseHandler(_eam);
        var dal = new DAL(_eam);
        var terminalSettings = _settingsService.GetValueString(SettingType.TerminalID);
        var storeSettings = _settingsService.GetValueString(SettingType.MerchantID);
        var accessToken = _eam.KeyValueStoreService.GetString("rennerixAccessToken", "");
        // Path is StoreEndpoint + "/" + merchant id + "/terminals", for example
        // ".../S1/terminals". This path has no refresh retry. CheckTerminalAsync runs it only
        // after CheckStoreIdAsync has passed.
        var (request, client) = requestHandler.RennerixGetRequest(requestUrl.StoreEndpoint + "/" + storeSettings + "/terminals");
        var terminals = await dal.ExecuteAsync(request, client);
        responseHandler.UpdateConnectionStatus(terminals);
        var result = JsonConvert.DeserializeObject<Terminals>(terminals.Content)!;
        // Matches the TerminalID setting exactly against each listed terminalId.
        return result.terminalList.Any(terminal => terminal.terminalId == terminalSettings);
    }

    /// <summary>
    /// Requests a device code and returns the login details
    /// </summary>
    public async Task<Login> AssignDeviceCodeAsync()
    {
        var result = await GetDeviceCodeAsync();
        // Login is read from the raw content of the device-code response.
        var login = JsonConvert.DeserializeObject<Login>(result.Content)!;
        _pluginLogger.Log(LoggingLevel.DEBUG, login.ToString());
        return login;
    }

    /// <summary>
    /// This method make sure that we receive the required tokens .
    /// </summary>
    /// <param name="deviceCode"> Device code generated from the authentication. </param>
    /// <returns> A Task</returns>
    
    public async Task<Authentication> GetAuthenticationAsync(string deviceCode)
    {
        RequestHandler requestHandler = new RequestHandler(_eam);
        ResponseHandler responseHandler = new ResponseHandler(_eam);
        var dal = new DAL(_eam);

        var (request, client) = requestHandler.Authentication(deviceCode);
        // Goes through DAL.PollAuthentication rather than ExecuteAsync.
        var result = await dal.PollAuthentication(request, client);
        responseHandler.UpdateConnectionStatus(result);
        var jsonResult = JsonConvert.DeserializeObject<Authentication>(result.Content)!;
        // Both tokens are written here without a null check. AssignTokenAsync checks the access
        // token only after this has happened.
        _eam.KeyValueStoreService.AddOrUpdateString("rennerixAccessToken", jsonResult.AccessToken);
        _eam.KeyValueStoreService.AddOrUpdateString("rennerixRefreshToken", jsonResult.RefreshToken);
        return jsonResult;
    }

    /// <summary>
    /// This method is responsible for generating the device code.
    /// </summary>
    /// <returns> A Task </returns>
    
    public async Task<IRestResponse> GetDeviceCodeAsync()
    {
        RequestHandler requestHandler = new RequestHandler(_eam);
        var responseHandler = new ResponseHandler(_eam);
        var dal = new DAL(_eam);

        var (request, client) = requestHandler.Verification();
        var response = await dal.ExecuteAsync(request, client);
        responseHandler.UpdateConnectionStatus(response);
        return response;
    }

    /// <summary>
    /// Either returns true or throws; it never returns false. The store check runs first, and the
    /// terminal check runs only if the store is found. Either failure logs the same store-related
    /// message.
    /// </summary>
    public async Task<bool> CheckTerminalAsync()
    {
        if (await CheckStoreIdAsync())
        {
            if (await CheckTerminalIdAsync())
            {
                return true;
            }
        }
        _pluginLogger.Log(LoggingLevel.ERROR, "Could not get correct store, please check your settings ");
        throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
    }

    public bool CheckIfTokenIsEmpty()
    {
        // A missing key (default "") and an empty stored value both count as no token.
        return string.IsNullOrEmpty(_eam.KeyValueStoreService.GetString("rennerixAccessToken", ""));
    }
    
    public async Task<bool> RefreshTokenAsync()
    {
        RequestHandler requestHandler = new RequestHandler(_eam);
        var responseHandler = new ResponseHandler(_eam);
        var dal = new DAL(_eam);
        
        // Defaults to "" when nothing is stored; the request is built anyway.
        var refreshToken = _eam.KeyValueStoreService.GetString("rennerixRefreshToken", "");
        
        var (request, client) = requestHandler.RefreshToken(refreshToken);
        
        var response = await dal.ExecuteAsync(request, client);
        
        responseHandler.UpdateConnectionStatus(response);
        
        var authResponse = JsonConvert.DeserializeObject<Authentication>(response.Content)!;
        
        // Success is judged only by a non-null AccessToken, not by the HTTP status. The returned
        // refresh token is stored as it came back.
        if (authResponse.AccessToken != null)
        {
            _eam.KeyValueStoreService.AddOrUpdateString("rennerixAccessToken", authResponse.AccessToken);
            _eam.KeyValueStoreService.AddOrUpdateString("rennerixRefreshToken", authResponse.RefreshToken);
            return true;
        }
        
        _pluginLogger.Log(LoggingLevel.WARNING, "Could not refresh token");
        return false;
    }

    public async Task AssignTokenAsync(string deviceCode)
    {
        _pluginLogger.Log(LoggingLevel.DEBUG, "AssignTokenAsync()");
        var result = await GetAuthenticationAsync(deviceCode);
        var accessToken = result.AccessToken;
        var refreshToken = result.RefreshToken;
        // Logs whether each token arrived, not the token values.
        _pluginLogger.Log(LoggingLevel.DEBUG, "AccessToken received: " + (accessToken != null));
        _pluginLogger.Log(LoggingLevel.DEBUG, "RefreshToken received: " + (refreshToken != null));
        // A null access token throws an EFTException. A refresh token is written only when it is
        // non-null, so an older stored one is kept otherwise.
        if (accessToken != null)
        {
            _eam.KeyValueStoreService.AddOrUpdateString("rennerixAccessToken", accessToken);
            if (refreshToken != null)
            {
                _eam.KeyValueStoreService.AddOrUpdateString("rennerixRefreshToken", refreshToken);
            }
        }
        else 
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Error in authentication: Cannot assign access token ");
            throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification\n Access Token could not be assigned");
        }
    }
}
