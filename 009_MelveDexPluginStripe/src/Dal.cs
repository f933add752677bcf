/*
 * Holds the settings service and logger passed in by EAManagement and offers send, receive and
 * send-then-receive calls. One instance is shared by EAMService and every EFT, whose EFTService
 * calls SendAndReceiveAsync.
 */
using System.Threading.Tasks;
using MelveDex.Domain;

namespace MelveDex.Plugin.Stripe
{
    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        internal Dal(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        public async Task SendAsync(dynamic requestObject)
        {
        }

        public async Task<dynamic> ReceiveAsync()
        {
            return null;
        }

        public async Task<dynamic> SendAndReceiveAsync(dynamic requestObject)
        {
            return null;
        }
    }
}
