/*
 * Declares the interaction with a user during a transaction: acknowledging prompts from the
 * terminal and asking which receipts to print, each driven by the request and response handlers.
 * Progress text goes to subscribers through the EFTDeviceMessageUpdate event.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Nepting.Interaction;
using MelveDex.Plugin.Nepting.Responses;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Nepting.Services
{
    public delegate void EFTPublishProgress(string message);

    internal interface IInteractionService
    {
        event EFTPublishProgress EFTDeviceMessageUpdate;

        Task<NeptingResponse> HandleInteractionAcknowledgment(IRequestHandler requestHandler, IResponseHandler responseHandler, NeptingResponse response);
        Task<PrintAnswer> HandlePrintAcknowledgment(IRequestHandler requestHandler, IResponseHandler responseHandler, ISettingsService settingService, NeptingResponse neptingResponse);
        void PublishProgressUpdate(string message);
    }
}
