/*
 * Declares handling of an exception together with the terminal response it relates to.
 */
using Adyen.Model.TerminalApi;
using System;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    internal interface IErrorService
    {
        void HandleError(Exception e, SaleToPOIResponse adyenResponse);
    }
}
