/*
 * Declares the authentication operations the plugin relies on: getting a device code, exchanging
 * it for tokens, checking or refreshing the stored token, and checking the terminal.
 */
using System.Threading.Tasks;
using MelveDex.Plugin.Rennerix.Responses;
using RestSharp;

namespace MelveDex.Plugin.Rennerix
{
    internal interface IAuthenticationService
    {
        Task<Login> AssignDeviceCodeAsync();

        Task AssignTokenAsync(string deviceCode);

        bool CheckIfTokenIsEmpty();

        Task<bool> CheckTerminalAsync();

        Task<Authentication> GetAuthenticationAsync(string deviceCode);

        Task<IRestResponse> GetDeviceCodeAsync();

        Task<bool> RefreshTokenAsync();
    }
}
