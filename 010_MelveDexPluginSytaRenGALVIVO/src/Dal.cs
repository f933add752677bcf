/*
 * Implements the IDal transport that EFTService calls with each request object built by
 * RequestHandler; whatever SendAndReceiveAsync returns goes unchanged to ResponseHandler. The
 * settings service and logger are the ones EAManagement creates and also shares with EFT.
 */
using System.Threading.Tasks;
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public Dal(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        // Send Request
        public async Task SendAsync(object requestObject)
        {
        }

        // Receive Response
        public async Task<object> ReceiveAsync()
        {
            return null;
        }

        // Send and Receive Response
        public async Task<object> SendAndReceiveAsync(object requestObject)
        {
            return null;
        }
    }
}
