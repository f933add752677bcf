/*
 * Runs the message exchange with the terminal through the data layer. While a reply is an
 * "EftRequest", it shows display text through EFTDeviceMessageUpdate or relays a question to the
 * UI client, sends the matching reply and reads the next one. It returns the first reply with any
 * other name, and it also asks the UI client whether to print each receipt, as settings allow.
 */
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Nepting.Interaction;
using MelveDex.Plugin.Nepting.Requests;
using MelveDex.Plugin.Nepting.Responses;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Nepting.Services
{
    internal class InteractionService : IInteractionService
    {
        private readonly IDal _dal;
        private readonly IStoreService _storeService;
        private readonly IPluginLogger _pluginLogger;
        public event EFTPublishProgress EFTDeviceMessageUpdate;

        internal InteractionService(IDal dal, IStoreService storeService, IPluginLogger pluginLogger)
        {
            _dal = dal;
            _pluginLogger = pluginLogger;
            _storeService = storeService;
        }

        /// <summary>
        /// Each pass sends one message and receives the next reply, which replaces the loop
        /// variable; there is no iteration cap, so the loop runs until a reply's MessageName
        /// differs.
        /// </summary>
        public async Task<NeptingResponse> HandleInteractionAcknowledgment(IRequestHandler requestHandler, IResponseHandler responseHandler, NeptingResponse response)
        {
            while (response.MessageName == "EftRequest")
            {
                if (response.MessageType == "PosDisplay")
                {
                    PublishProgressUpdate(response.Text);
                    // NoAck empty or "0" means the terminal expects an acknowledgement of the
                    // display; otherwise null is passed and no display request is built.
                    if (string.IsNullOrEmpty(response.NoAck) || response.NoAck == "0")
                    {
                        InteractionRequest displayRequest = requestHandler.CreateDisplayRequest();
                        response = await _dal.SendAndReceiveInteractionAsync(displayRequest, _storeService);
                    }
                    else {
                        response = await _dal.SendAndReceiveInteractionAsync(null, _storeService);
                    }
                }
                else {
                    string question = requestHandler.CreateQuestion(response);
                    string cardAnswer = await _dal.ConnectToUIClientAsync(question, response, 0, false);
                    // TIMEOUT and ERROR become an empty answer, so the terminal still receives an
                    // acknowledgement and the loop can continue.
                    if (cardAnswer == "TIMEOUT" || cardAnswer == "ERROR") 
                    {
                        cardAnswer = "";
                        _pluginLogger.Log(LoggingLevel.INFO, "Nepting Timeout or Internal Error!");
                    }
                    Answer answer = responseHandler.ProcessUserAnswer(cardAnswer);
                    _pluginLogger.Log(LoggingLevel.INFO, "Received UI Answer Is: " + JsonConvert.SerializeObject(answer));
                    InteractionRequest acknowledgeRequest = requestHandler.CreateAcknowledgeRequest(answer, _storeService);
                    response = await _dal.SendAndReceiveInteractionAsync(acknowledgeRequest, _storeService);
                }
            }
            return response;
        }

        public async Task<PrintAnswer> HandlePrintAcknowledgment(IRequestHandler requestHandler, IResponseHandler responseHandler, ISettingsService settingService, NeptingResponse neptingResponse)
        {
            // Starts empty and is passed into each ProcessPrintAnswer call, so the customer and
            // merchant answers accumulate in one object; if neither question is asked it is
            // returned as is.
            PrintAnswer result = new PrintAnswer();
            // Asked only when the reply has customer ticket text and the AskPrintCustomerReceipt
            // setting is on; the merchant question follows the same rule.
            if (!string.IsNullOrEmpty(neptingResponse.HolderTicket) && settingService.GetValueBool(SettingType.AskPrintCustomerReceipt))
            {
                PublishProgressUpdate("Check Printing");
                string holderQuestion = requestHandler.CreatePrintQuestion("Do you want to print customer receipt?");
                string holderAnswer = await _dal.ConnectToUIClientAsync(holderQuestion, null, 30000, true);
                result = responseHandler.ProcessPrintAnswer(holderAnswer, "CUSTOMER", result);
            }
            if (!string.IsNullOrEmpty(neptingResponse.MerchantReceipt) && settingService.GetValueBool(SettingType.AskPrintMerchantReceipt))
            {
                PublishProgressUpdate("Check Printing");
                string merchantQuestion = requestHandler.CreatePrintQuestion("Do you want to print merchant receipt?");
                string merchantAnswer = await _dal.ConnectToUIClientAsync(merchantQuestion, null, 30000, true); 
                result = responseHandler.ProcessPrintAnswer(merchantAnswer, "MERCHANT", result);
            }
            return result;
        }

        public void PublishProgressUpdate(string message)
        {
            // With no subscribers the event is null and the message is dropped.
            EFTDeviceMessageUpdate?.Invoke(message);
        }
    }
}
