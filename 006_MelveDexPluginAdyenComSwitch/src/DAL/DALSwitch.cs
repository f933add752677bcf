/*
 * Abstract base for the terminal data-access layer. Subclasses supply the connection, kept in the
 * shared Client field, and the transport for terminal-API and checkout requests. This class adds a
 * health check and exception mapping on top of them. DiagnosticsAsync connects on demand, has the
 * IDalService build a diagnosis request, sends it through the subclass's ProcessTransactionAsync
 * and reduces the reply to a bool. CloseConnection clears Client, so the next diagnostics call
 * reconnects.
 */
using Adyen;
using Adyen.HttpClient;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web;

namespace MelveDex.Plugin.AdyenCom.Switch.DAL
{
    public abstract class DalSwitch : IDAL
    {
        /// <summary>
        /// DiagnosticsAsync treats null as not connected and calls InitializeConnection before
        /// sending; CloseConnection puts it back to null.
        /// </summary>
        public Client Client;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDalService _dalService;

        public abstract void InitializeConnection();
        public abstract Task<SaleToPOIResponse> ProcessTransactionAsync(SaleToPOIRequest requestData);
        public abstract Task<Adyen.Model.Checkout.PaymentResponse> ProcessTransactionAsync(Adyen.Model.Checkout.PaymentRequest requestData);
        public abstract Task<Adyen.Model.Checkout.PaymentCaptureResponse> ProcessFinalizePreAuthAsync(Adyen.Model.Checkout.PaymentCaptureRequest paymentCaptureRequest, string originalId);
        public abstract Task<Adyen.Model.Checkout.PaymentAmountUpdateResponse> ProcessUpdatePreAuthAsync(Adyen.Model.Checkout.PaymentAmountUpdateRequest paymentAmountUpdateRequest, string originalId);
        public abstract Task<Adyen.Model.Payment.ModificationResult> ProcessCancelPreAuthAsync(Adyen.Model.Payment.CancelOrRefundRequest cancelPreAuthRequest);

        /// <summary>
        /// Subclasses get a DalService built from settings here; the internal overload lets tests
        /// or callers inject any IDalService instead.
        /// </summary>
        protected DalSwitch(IPluginLogger pluginLogger, ISettingsService settingsService) : this(pluginLogger, new DalService(settingsService)) { }
        internal DalSwitch(IPluginLogger pluginLogger, IDalService dalService)
        {
            _pluginLogger = pluginLogger;
            _dalService = dalService;
        }

        public virtual void OnLogReceived(string message) {
            _pluginLogger.Log(LoggingLevel.TRACE, message);
        }

        /// <summary>
        /// Returns true only for a healthy diagnosis reply; a null reply or payload, an event
        /// notification or any other payload type gives false. EngineException passes through
        /// untouched, and every other exception is logged and rethrown as EAException Unknown.
        /// </summary>
        public async Task<bool> DiagnosticsAsync(string terminalId)
        {
            try
            {
                if (Client == null)
                {
                    InitializeConnection();
                }

                SaleToPOIRequest diagnosticsRequest = _dalService.CreateDiagnosticsRequest(terminalId);

                SaleToPOIResponse diagnosticsResponse = await ProcessTransactionAsync(diagnosticsRequest);
                bool isSucessfull = false;
                if (diagnosticsResponse == null || diagnosticsResponse.MessagePayload == null)
                {
                    return false;
                }

                if (diagnosticsResponse.MessagePayload is DiagnosisResponse diagnosis)
                {
                    if (diagnosis.HostStatus != null)
                    {
                        // The check reads only the first host entry, and a null flag counts as
                        // unreachable. For example, Result Success with IsReachableFlag false
                        // yields false.
                        bool hostReachable = diagnosis.HostStatus[0].IsReachableFlag.GetValueOrDefault(false);
                        isSucessfull = diagnosis.Response.Result.Equals(ResultType.Success) & hostReachable;
                    }
                    else if (diagnosis.POIStatus != null)
                    {
                        // Without host status, the terminal's own state decides: GlobalStatus must
                        // be OK and CommunicationOKFlag true. If neither status is present, the
                        // result stays false.
                        isSucessfull = diagnosis.POIStatus.GlobalStatus.Equals(GlobalStatusType.OK) && diagnosis.POIStatus.CommunicationOKFlag.GetValueOrDefault(false);
                    }
                }
                else if (diagnosticsResponse.MessagePayload is EventNotification eventNotification)
                {
                    // An event notification arriving instead of a diagnosis means the check
                    // failed; its details are URL-decoded before logging.
                    _pluginLogger.Log(LoggingLevel.ERROR, string.Format("Diagnosis not successful, EventToNotify={0}; EventDetails={1}", eventNotification.EventToNotify, HttpUtility.UrlDecode(eventNotification.EventDetails)));
                }
                return isSucessfull;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Exception thrown when sending Diagnostics request, message=" + e?.ToString());
                throw new EAException(EAException.EAErrorCode.Unknown, "Error while sending Diagnostics request", e);
            }
        }

        /// <summary>
        /// Returns the mapped exception rather than throwing it, so the caller chooses where to
        /// throw. WebException is matched on message text: timeouts and refused connections both
        /// become ConnectionTimeout, and other messages fall to CommunicationFailure.
        /// HttpClientException also becomes CommunicationFailure, after its inner exception is
        /// logged.
        /// </summary>
        public Exception ProcessException(Exception incomingException)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, incomingException.Message);
            if (incomingException is WebException)
            {
                if (incomingException.Message.Contains("The operation has timed out"))
                {
                    return new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out", incomingException);
                }
                else if (incomingException.Message.Contains("Unable to connect to the remote server"))
                {
                    return new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out", incomingException);
                }
            }
            else if (incomingException is HttpClientException)
            {
                if ((incomingException as HttpClientException).InnerException != null)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Inner exception:");
                    if (incomingException.InnerException != null)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, incomingException.InnerException.ToString());
                    }
                }
                return new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal", incomingException);
            }
            return new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal", incomingException);
        }

        /// <summary>
        /// Only drops the reference, so the next DiagnosticsAsync call initializes a new
        /// connection.
        /// </summary>
        public void CloseConnection()
        {
            Client = null;
        }
    }
}
