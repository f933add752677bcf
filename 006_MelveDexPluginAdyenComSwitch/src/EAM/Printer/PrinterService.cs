/*
 * Sends receipts and QR barcodes to the payment terminal and interprets its print replies. Each
 * print builds a request through PrinterRequestService, sends it with IDAL.ProcessTransactionAsync
 * and hands the reply to HandlePrintResponse. When the terminal reports Busy, HandlePrintResponse
 * calls RetryPrintAsync, which resends the same request object with a new ServiceID every 2
 * seconds. It keeps doing so until the print succeeds or a 20-second window expires. Other
 * failures become exceptions.
 */
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MelveDex.Plugin.AdyenCom.Switch.EAM.Printer
{
    public class PrinterService : IReceiptPrinting, IPrinterService, IBarcodePrintingFromString
    {

        private readonly IPrinterRequestService _requestService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDAL _dal;
        private readonly IBaseRequestService _baseRequestService;

        public PrinterService(IDAL dal, ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _dal = dal;
            _baseRequestService = new BaseRequestService(settingsService, pluginLogger);
            _requestService = new PrinterRequestService(settingsService, _baseRequestService);
        }

        /// <summary>
        /// The empty accessors discard subscriptions, so this event is never raised.
        /// </summary>
        public event PrintingStatus PrintingEvent { add { } remove { } }

        /// <summary>
        /// Any exception is logged and rethrown as is. This includes the plain Exception from
        /// HandlePrintResponse and a cast failure if the reply is not a PrintResponse.
        /// </summary>
        public async Task<bool> PrintAsync(List<ReceiptLine> printBuffer)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PrintReceipt()");
            try
            {
                SaleToPOIRequest printRequest = _requestService.ConstructPrintRequest(printBuffer);
                SaleToPOIResponse response = await _dal.ProcessTransactionAsync(printRequest);
                return await HandlePrintResponse(response, printRequest);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "PrintReceipt failed, e: " + e.Message);
                throw;
            }
        }

        public async Task<bool> PrintAsync(BarcodePrintingRequest barcodeRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PrintBarcode()");
            _pluginLogger.Log(LoggingLevel.TRACE, "BarcodeRequest: " + barcodeRequest?.ToString());

            try
            {
                // Non-QR types are rejected here. The resulting ArgumentException is caught below
                // and surfaces as EAException PrintingError.
                if (barcodeRequest.BarcodeType != BarcodePrintType.QRCode)
                {
                    throw new ArgumentException("Invalid barcodeType type. Only QRCode is currently supported in Adyen.", barcodeRequest.BarcodeType.ToString());
                }

                SaleToPOIRequest printBarcodeRequest = _requestService.ConstructPrintBarcodeRequest(barcodeRequest);
                SaleToPOIResponse response = await _dal.ProcessTransactionAsync(printBarcodeRequest);
                return await HandlePrintResponse(response, printBarcodeRequest);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "PrintBarcode failed, e: " + e.Message);
                throw new EAException(EAException.EAErrorCode.PrintingError, "Print unsuccessful", e);
            }
        }

        /// <summary>
        /// Success returns true. A Failure with any condition other than Busy throws a plain
        /// Exception naming the condition. Busy on the first try starts RetryPrintAsync, while Busy
        /// during a retry returns false so the retry loop keeps going. Anything else throws
        /// EAException PrintingError.
        /// </summary>
        private async Task<bool> HandlePrintResponse(SaleToPOIResponse response, SaleToPOIRequest request, bool firstTry = true)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandlePrintResponse()");
            PrintResponse printResponse = (PrintResponse)response.MessagePayload;
            if (printResponse.Response.Result == ResultType.Success)
            {
                return true;
            }
            if (printResponse.Response.Result == ResultType.Failure && printResponse.Response.ErrorCondition != ErrorConditionType.Busy)
            {
                throw new Exception("Adyen ErrorCondition:" + printResponse.Response.ErrorCondition);
            }
            if (printResponse.Response.ErrorCondition == ErrorConditionType.Busy && firstTry)
            {
                return await RetryPrintAsync(request);
            }
            else if (printResponse.Response.ErrorCondition == ErrorConditionType.Busy && !firstTry)
            {
                return false;
            }
            throw new EAException(EAException.EAErrorCode.PrintingError, "HandlePrintResponse Unsuccessful");
        }
        // hung terminal check from app side until span up to 20 seconds
        private async Task<bool> RetryPrintAsync(SaleToPOIRequest request)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RetryPrintAsync()");

            // The token is used only by the delays, not by the send, so a request already in
            // flight runs to completion. A cancelled delay throws TaskCanceledException, which
            // becomes the timeout EAException. Worked example: the first resend happens at about 2
            // s, then roughly every 2 s plus request time until 20 s pass. Non-Busy failures from
            // HandlePrintResponse escape this catch unchanged.
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
            {
                try
                {
                    await Task.Delay(2000, cts.Token); // Initial delay before starting retries

                    while (!cts.Token.IsCancellationRequested)
                    {
                        // Each resend gets a new 8-digit ServiceID, so it is not sent with the ID
                        // of the rejected request.
                        request.MessageHeader.ServiceID = _baseRequestService.GetRandom8Digits();
                        SaleToPOIResponse saleToPoiResponse = await _dal.ProcessTransactionAsync(request);
                        bool isSuccessful = await HandlePrintResponse(saleToPoiResponse, request, false);

                        if (isSuccessful)
                        {
                            return true;
                        }
                        await Task.Delay(2000, cts.Token);
                    }
                }
                catch (TaskCanceledException e)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "RetryPrintAsync timed out after 20 seconds.");
                    throw new EAException(EAException.EAErrorCode.PrintingError, "RetryPrintAsync timed out after 20 seconds.", e);
                }
            }
            // Reached when cancellation is noticed at the loop check rather than inside a delay,
            // which can happen after a send that took past the 20-second mark.
            throw new EAException(EAException.EAErrorCode.PrintingError, "RetryPrinting Unsuccessful");
        }
    }
}
