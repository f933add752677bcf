/*
 * Implements IDal with three asynchronous members that do no I/O: SendAsync completes at once, and
 * ReceiveAsync and SendAndReceiveAsync both yield null, which EFTService hands to the response
 * handler as the raw reply.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using System.Threading.Tasks;
    using MelveDex.Domain;

    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;

        private readonly IPluginLogger _pluginLogger;

        public Dal(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            this._settingsService = settingsService;
            this._pluginLogger = pluginLogger;
        }

        public async Task SendAsync(object requestObject)
        {
        }

        public async Task<object> ReceiveAsync()
        {
            return null;
        }

        public async Task<object> SendAndReceiveAsync(object requestObject)
        {
            return null;
        }
    }
}
