/*
 * Calls into an assembly loaded from the path in the FilePath setting, using reflection. Each
 * Execute method packs fields of a MultiPayRequest into a positional argument array that ends in
 * an output slot. CallMethod then loads the assembly and creates a fresh instance of the named
 * type. It invokes the requested method by name on a thread-pool thread and returns whatever
 * string ends up in that last slot. Load failures and call failures become EAException with
 * different error codes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.MultiPay.Standard 
{
    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;
        public int CloseSession;

        public Dal(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public async Task <string> ExecuteBaseCallAsync(MultiPayRequest request, string method)
        {
            // Argument order must match the target method's parameter list. The trailing null is
            // the output slot that CallMethod reads back.
            var arguments = new object[]
            {
                request.Amount,
                request.MainIp,
                request.MainPort,
                request.ListenerStatusIp,
                request.ListenerStatusPort,
                request.TmoRev,
                request.PrintReceipt,
                request.TransactionId,
                null
            };
            return await CallMethod(method, arguments);
        }

        public async Task <string> ExecuteReportCallAsync(MultiPayRequest request, string method)
        {
            var arguments = new object[]
            {
                request.CloseSession,
                request.MainIp,
                request.MainPort,
                request.ListenerStatusIp,
                request.ListenerStatusPort,
                request.TmoRev,
                request.PrintReceipt,
                null
            };
            return await CallMethod(method, arguments);
        }  


        public async Task<string> ExecuteGetLastCallAsync(MultiPayRequest request, string method)
        {
            object[] arguments = {request.MainIp, request.MainPort, string.Empty};
            return await CallMethod(method, arguments);
        }  

        private object getDll()
        {
            try
            {
                var path             = _settingsService.GetValueString(SettingType.FilePath);
                var multiPayAssembly = Assembly.LoadFrom(path);
                var multiPayClass    = multiPayAssembly.GetType("PAGAMENTOLib.argpayClass");
                return Activator.CreateInstance(multiPayClass);
            }
            catch (Exception exception)
            {
                throw new EAException(EAException.EAErrorCode.SessionInProgress, exception.ToString());
            }
        }

        private async Task<string> CallMethod(string methodName, params object[] args)
        {
            // getDll runs outside the try below, so its EAException reaches the caller unchanged
            // instead of being rewrapped as CommunicationFailure.
            var multiPaydll = getDll();
            try
            {
                var method = multiPaydll.GetType().GetMethod(methodName);
                // If no public method has this name, the null-conditional skips the call and the
                // untouched last argument is returned. Reflection writes ref or out results back
                // into args, which is how a result reaches that slot.
                await Task.Run(() => method?.Invoke(multiPaydll, args));
                return args.Last() as string;
            }
            catch (Exception exception)
            {
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, exception.ToString());
            }
        }
    }
}
