/*
 * Receives Adyen webhook POSTs, reads the raw body and passes it to every initialized payment
 * plugin of an Adyen or Straumur type through the shared EngineServiceController instance. Post
 * wraps the body in one CheckoutResponse, then starts one background task per plugin found by
 * GetAdyenPlugins, and each task logs its own failures. The reply is a plain-text "[accepted]"
 * once the tasks are started, 400 for an empty or whitespace body, and 500 if reading the body or
 * finding plugins throws.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.ECOM;
using MelraRen.Controllers;
using MelraRen.Core;
using ExternalAccessoryType = MelveDex.Factory.Standard2.ExternalAccessoryType;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelraRen.Controllers.Adyen
{
    [ApiController]
    [Route("webhook/[controller]")]
    public class AdyenController : ControllerBase
    {
        /// <summary>
        /// Created in the constructor with the "AdyenWebhook" source name, and every log line in
        /// this class goes through it.
        /// </summary>
        LogService logService;

        public AdyenController()
        {
            logService = new LogService("AdyenWebhook");
        }

        [HttpPost]
        public async Task<IActionResult> Post()
        {
            try
            {
                logService.Log(System.DateTime.Now, LoggingLevel.DEBUG, "Adyen webhook received");

                using (var reader = new System.IO.StreamReader(Request.Body))
                {
                    var requestBody = await reader.ReadToEndAsync();
                    logService.Log(System.DateTime.Now, LoggingLevel.INFO, "Adyen webhook request: " + requestBody);

                    if (string.IsNullOrWhiteSpace(requestBody))
                    {
                        return BadRequest("Empty webhook payload");
                    }

                    // A single CheckoutResponse object is shared by all plugin tasks, so each
                    // plugin receives the same JsonRequest.
                    var response = new CheckoutResponse();
                    response.JsonRequest = requestBody;

                    var adyenPlugins = GetAdyenPlugins();
                    var tasks = new List<Task>();

                    foreach (var plugin in adyenPlugins)
                    {
                        // Each plugin gets its own task, so an exception from one plugin is caught
                        // and logged without stopping the others or changing the reply.
                        tasks.Add(Task.Run(() =>
                        {
                            try
                            {
                                EngineServiceController.Instance.ReturnResponseFromWebhook(response, plugin.ID);
                            }
                            catch (Exception ex)
                            {
                                logService.Log(System.DateTime.Now, LoggingLevel.ERROR, $"Error returning Adyen webhook response for plugin {plugin.ID}: {ex}");
                            }
                        }));
                    }


                    return Content("[accepted]", "text/plain");
                }
            }
            catch (Exception)
            {
                logService.Log(System.DateTime.Now, LoggingLevel.ERROR, "Error processing Adyen webhook");
                return StatusCode(500, "Internal Server Error");
            }
        }


        internal List<global::MelveDex.Domain.ExternalAccessoryManagement.TerminalConnection> GetAdyenPlugins()
        {
            var allPlugins = EngineServiceController.Instance.GetAllPaymentPlugins();

            // Keeps plugins whose PSPType matches one of four accessory types and that report
            // Initialized, and an empty list means no tasks start but the reply is still
            // "[accepted]".
            var adyenPlugins = allPlugins.FindAll(p =>
                (p.PSPType == (int)ExternalAccessoryType.AdyenCloud || p.PSPType == (int)ExternalAccessoryType.AdyenLocal || p.PSPType == (int)ExternalAccessoryType.StraumurCloud || p.PSPType == (int)ExternalAccessoryType.StraumurLocal) &&
                p.Initialized == true);
            return adyenPlugins;
        }
    }
}
