/*
 * Logs in to the terminal service unless a token from today is already stored. It sends a login
 * request and passes the reply through the interaction loop, then gives a successful reply to the
 * response handler together with the store service.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Nepting.Requests;
using MelveDex.Plugin.Nepting.Responses;

namespace MelveDex.Plugin.Nepting.Services
{
    internal class LoginService : ILoginService
    {
        private IStoreService _storeService;
        private IPluginLogger _pluginLogger;
        private IInteractionService _interactionService;
        private readonly IDal _dal;

        public LoginService(IStoreService storeService, IDal dal, 
             IPluginLogger pluginLogger, IInteractionService interactionService)
        {
            _storeService = storeService;
            _pluginLogger = pluginLogger;
            _dal = dal;
            _interactionService = interactionService;
        }

        public async Task LoginAsync(IRequestHandler requestHandler, IResponseHandler responseHandler, bool force)
        {
            StoreData storeData = _storeService.GetStoreData();

            // Example: a stored token with a last login earlier today and force false returns at
            // once. With no stored date the getter yields DateTime.MinValue text, whose date is
            // never today, so the login runs.
            if (DateTime.Parse(storeData.LastLogin).Date == DateTime.Now.Date && !string.IsNullOrEmpty(storeData.Token) && !force)
                return;

            LoginRequest request = requestHandler.CreateLoginRequest();
            await Task.Run(async () =>
            {
                NeptingResponse response = await _dal.SendAndReceiveAsync(request, _storeService);
                response = await _interactionService.HandleInteractionAcknowledgment(requestHandler, responseHandler, response);
                // A GlobalStatus of 1 counts as success; empty or any other number logs the status
                // and throws EFTException, which surfaces to the awaiting caller.
                if (!string.IsNullOrEmpty(response.GlobalStatus) && int.Parse(response.GlobalStatus) == 1)
                {
                    responseHandler.ProcessLoginResponse(response, _storeService);
                    return;
                }
                _pluginLogger.Log(LoggingLevel.ERROR,"Could not create Token Nepting Global Response is: " + response.GlobalStatus);
                throw new EFTException(default(EFTException.EFTErrorCode), "Could not create Token");

            });
        }
    }
}
