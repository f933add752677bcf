using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.UnionPay {
    /// <summary>
    /// Reprint works by asking the terminal to print again. The response is parsed and logged only,
    /// and nothing is returned to the caller.
    /// </summary>
    class PrinterService: IPrinterService, IReprintLast, IReprint {

        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Printing status is never raised, so subscriptions have no effect.
        /// </summary>
        public event PrintingStatus PrintingEvent { add {} remove {} }

        public PrinterService(PluginLogger pluginLogger) {
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// The task is awaited, so exceptions thrown inside Task.Run reach these handlers and
        /// are wrapped as EAException unless they are already engine exceptions.
        /// </summary>
        public async Task PrintAsync() {
            _pluginLogger.Log(LoggingLevel.INFO, "Reprint()");
            
            try {
                await Task.Run(() => {
                    // Call in request handler
                    char[] request = RequestHandler.CreateReprintRequest(_pluginLogger);
                    
                    // Call the bankall dll
                    byte[] response = new byte[2048];
                    DAL.bankall(request, response);
                    
                    // Call in response handler
                    UnionResponse unionResponse = new UnionResponse(response, _pluginLogger);
                    
                    _pluginLogger.Log(LoggingLevel.DEBUG, "Raw reprint response: " + unionResponse.FullResponse);
                    return;
                });
            } catch (EngineException) {
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in reprint: " + e.Message);
                throw new EAException(EAException.EAErrorCode.PrintingError, "Could not reprint the last receipt", e);
            }
        }
    }
}
