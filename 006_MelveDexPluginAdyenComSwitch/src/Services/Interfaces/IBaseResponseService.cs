/*
 * Declares helpers that turn a response's error condition and its additional response data into
 * strings.
 */
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;

namespace MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces
{
    internal interface IBaseResponseService
    {
        string HandleResponseErrorCondition(Response response);
        string GetAdditionalResponseString(SaleToPOIResponse adyenResponse);
        /// <summary>
        /// The refusal flag is optional and defaults to false.
        /// </summary>
        string GetAdditionalResponseString(string additionalResponse, bool isRefusalResponse = false);
    }
}
