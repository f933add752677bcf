/*
 * Runs the external payment library by reflection. It loads the assembly at the path in settings,
 * creates an instance of PAGAMENTOLib.argpayClass, and invokes one named method with arguments
 * taken from an ArgenteaRequest. The four Execute methods differ only in which arguments they
 * pass. Each argument list ends in a slot, and whatever that slot holds after the call is returned
 * as the result string. CallMethod loads the assembly and creates a new instance on every call. A
 * load failure becomes an EAException with FailedToConnect, and an invocation failure becomes one
 * with CommunicationFailure.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Reflection;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Argentea
{
    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        public int CloseSession;

        public Dal(ISettingsService settingsService)
        {
            _settingsService = settingsService;
            _pluginLogger = new PluginLogger();
        }

        public async Task<string> ExecuteBaseCallAsync(ArgenteaRequest request, string method)
        {
            // Argument order is operation, amount in cents, timeout, transaction id, then a null
            // slot for the reply text.
            return await CallMethod(method, request.Operation, request.Amount, request.TmoRev, request.TransactionId, null);
        }

        public async Task<string> ExecuteReportCallAsync(ArgenteaRequest request, string method)
        {
            // Passes the operation, the close-session flag (0 for an X report and 1 for a Z
            // report, as set in RequestHandler), then a null slot for the reply.
            return await CallMethod(method, request.Operation, request.CloseSession, null);
        }

        public async Task<string> ExecuteEODCallAsync(ArgenteaRequest request, string method)
        {
            return await CallMethod(method, request.Operation, null);
        }

        public async Task<string> ExecuteGetLastCallAsync(ArgenteaRequest request, string method)
        {
            // The only argument is an empty-string slot, so the reply text is all that comes back.
            return await CallMethod(method, string.Empty);
        }

        /// <summary>
        /// Reads the assembly path from SettingType.FilePath on each call. Any failure to load the
        /// assembly, find the type or create it is logged and rethrown as FailedToConnect.
        /// </summary>
        private object getDll()
        {
            try
            {
                var path = _settingsService.GetValueString(SettingType.FilePath);
                var assembly = Assembly.LoadFrom(path);
                var type = assembly.GetType("PAGAMENTOLib.argpayClass");
                return Activator.CreateInstance(type);
            }
            catch(Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Dll cannot be found: " + exception);
                throw new EAException(EAException.EAErrorCode.FailedToConnect, exception.ToString());   
            }
        }

        private async Task<string> CallMethod(string methodName, params object[] args)
        {
            // Sits outside the try, so its FailedToConnect exception reaches the caller unwrapped.
            var ArgenteaPaydll = getDll();
            try
            {
                MethodInfo method = ArgenteaPaydll.GetType().GetMethod(methodName);
                // Runs the blocking library call on a thread-pool thread. If the method declares
                // ref or out parameters, Invoke writes their new values back into args.
                await Task.Run(() => {
                    method?.Invoke(ArgenteaPaydll, args);
                });

                // Returns the final slot after the call. If no public method has that name,
                // nothing is invoked and the slot comes back unchanged: null, or empty for the
                // get-last call.
                return args.Last() as string;
            }
            catch(Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, methodName + exception);
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, exception.ToString());                   
            }
        }
    }
}
