/*
 * Declares shared pieces for building terminal requests: a default request, entry modes, acquirer
 * data, and additional data as a sorted string dictionary. It also covers a reference lookup from
 * an original reference, random eight-digit strings and a response summary string.
 */
using Adyen.Model.Terminal;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using System.Collections.Generic;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    internal interface IBaseRequestService
    {
        SaleToPOIRequest DefaultRequest();
        EntryModeType[] GetEntryMode();
        SaleToAcquirerData GetAcquirerData();
        SortedDictionary<string, string> GetAdditionalDataAsDictionary(string additionalId);
        string GetPspReference(string originalReference);
        string GetRandom8Digits();
        string GetAdditionalResponseString(SaleToPOIResponse adyenResponse);
    }
}
