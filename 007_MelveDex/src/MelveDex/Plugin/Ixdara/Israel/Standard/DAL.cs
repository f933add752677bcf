/*
 * Wraps each terminal operation of the MX gateway library in an async method that follows one
 * pattern: build a command object, log its request XML, run the blocking SendCommand on a
 * thread-pool task, then pass the command's Response to ResponseHandler.CheckForError and usually
 * to a ResponseHandler converter. The settings service supplies the gateway folder and the
 * terminal timeout, and the key-value store supplies the stored batch id and EFT transaction id.
 * Connect must run first, because it sets the gateway folder before it opens the link.
 * ProcessCardDetails first confirms an open session through a STATUS query. GetCreditTerms,
 * GetTransType and GetInstallments read the command object that GetTransactionById returns.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MX;
using static MX.Commands.Admin;
using static MX.Commands.Device;
using static MX.Commands.General;
using static MX.Commands.Payment;
using static MX.Commands.Report;
using static MX.Commands.Session;
using MX.Models.CommandsStruct;
using Signature = MelveDex.Domain.EFT.Signature;
using STATUS = MX.Commands.Admin.STATUS;
using OPEN_LANE = MX.Commands.Admin.OPEN_LANE;
using CLOSE_LANE = MX.Commands.Admin.CLOSE_LANE;
using EOD = MX.Commands.Admin.EOD;
using SIGNATURE = MX.Commands.Device.SIGNATURE;
using CARD_DATA = MX.Commands.Device.CARD_DATA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdara.Israel.Standard.COM.Objects;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    /// <summary>
    /// Provides all operations related to communication with terminal
    /// </summary>
    internal class DAL
    {
        /// <summary>
        /// Read for the gateway folder, the terminal timeout and error checking; ResponseHandler
        /// also receives it when it builds authorize results.
        /// </summary>
        private readonly ISettingsService settingsService;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Internal so other plugin code can share the same store; here it provides BatchId and
        /// EFTTransactionId and is passed to the discovery, authorize and last-transaction
        /// converters.
        /// </summary>
        internal readonly KeyValueStoreService keyValueStoreService;

        /// <summary>
        /// Read from settings on every access and not cached, so Connect picks up a changed folder
        /// the next time it runs.
        /// </summary>
        internal string Filepath
        { get { return settingsService.GetValueString(SettingType.FilePath); } }

        public DAL(ISettingsService settings, KeyValueStoreService keyValueStore, PluginLogger pluginLogger)
        {
            settingsService = settings;
            keyValueStoreService = keyValueStore;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Opens RS/USB connection with interface gateway 
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Connect()
        {
            // The gateway folder is assigned to the static GeneralInfo.Path before Gateway.Connect
            // runs, so the connection uses the current setting; both calls block, so they run off
            // the caller's thread.
            await Task.Run(() =>
            {
                GeneralInfo.Path = Filepath; //Reading the gateway folder
                Gateway.Connect("", 0, false, 10); // Opens RS/USB connection with interface gateway
            });
            // The result comes from asking the gateway afterwards, so it reports the actual link
            // state rather than whether Connect returned normally.
            return Gateway.IsConnected();
        }

        /// <summary>
        /// Closes connection with interface gateway
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Disconnect()
        {
            await Task.Run(() =>
            {
                Gateway.Disconnect(); //Close the connection
            });
            // This returns the state after disconnecting, so false means the link is closed and
            // true means it is still open.
            return Gateway.IsConnected();
        }

        /// <summary>
        /// Put off/on, check terminal plugged or not
        /// </summary>
        /// <returns></returns>
        public async Task<bool> HealthCheck()
        {
            await Task.Run(() =>
            {
                // A fresh HealthCheck is built and logged on each call, but the result is read
                // from its static IsTerminalPaired flag rather than from this instance.
                MX.HealthCheck healthCheck = new MX.HealthCheck();
                healthCheck.Run(1.0M);
                _pluginLogger.Log(LoggingLevel.INFO, healthCheck.ToString());
            });

            return MX.HealthCheck.IsTerminalPaired;
        }

        /// <summary>
        /// Sends ping command to the terminal
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Ping()
        {
            // Ping and the other command methods use CheckForError's verdict as their bool result,
            // and they log the raw response text after the check.
            var pingCommand = new Ping();

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + pingCommand.RequestModel.ToXml());

                // The timeout comes from the TimeoutValue setting and is applied after the request
                // XML has been logged, so the logged XML is the request as first built.
                pingCommand.RequestModel.SetTerminalTimeOut((int)settingsService.GetValueInt(SettingType.TimeoutValue));
                pingCommand.SendCommand();
            });
            var isSuccess = ResponseHandler.CheckForError(pingCommand.Response, settingsService, _pluginLogger);
            _pluginLogger.Log(LoggingLevel.INFO, "\n" + pingCommand.Response.RowData);

            return isSuccess;
        }

        /// <summary>
        /// Gets status of the terminal
        /// </summary>
        /// <returns></returns>
        public async Task<Response> GetStatus()
        {
            // The STATUS command is also sent synchronously by IsSessionOpen.
            var statusCommand = new STATUS();

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + statusCommand.RequestModel.ToXml());

                statusCommand.SendCommand();
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + statusCommand.Response.RowData);
            });

            // The error check only logs and reports here; its result is ignored, and the raw
            // Response is returned whether or not it succeeded.
            ResponseHandler.CheckForError(statusCommand.Response, settingsService, _pluginLogger);

            return statusCommand.Response;
        }

        /// <summary>
        /// Sends a command for opening a cashier
        /// </summary>
        /// <returns></returns>
        public async Task<bool> OpenLane()
        {
            // Opening, closing, starting and finishing follow the same sequence: log the request,
            // send it off-thread, check the response, log the response text, and return the check
            // result.
            var openLaneCommand = new OPEN_LANE();

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "OpenLane request:\n" + openLaneCommand.RequestModel.ToXml());

                openLaneCommand.SendCommand();
                
            });

            var isSuccess = ResponseHandler.CheckForError(openLaneCommand.Response, settingsService, _pluginLogger);
            _pluginLogger.Log(LoggingLevel.INFO, "OpenLane response:\n" + openLaneCommand.Response.RowData);

            return isSuccess;
        }

        /// <summary>
        /// Sends a command for closing the cashier
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CloseLane()
        {
            var closeLaneCommand = new CLOSE_LANE();

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "CloseLane request:\n" + closeLaneCommand.RequestModel.ToXml());

                closeLaneCommand.SendCommand();
                
            });

            var isSuccess = ResponseHandler.CheckForError(closeLaneCommand.Response, settingsService, _pluginLogger);
            _pluginLogger.Log(LoggingLevel.INFO, "CloseLane response:\n" + closeLaneCommand.Response.RowData);

            return isSuccess;
        }

        /// <summary>
        /// Open session
        /// </summary>
        /// <returns></returns>
        public async Task<bool> StartTransaction()
        {
            // The request fields are fixed values plus the local time at the moment the command
            // object is built, not when it is sent.
            var startTransCommand = new START_TRANSACTION("1", "1", 1, DateTime.Now);

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "StartTransaction request:\n" + startTransCommand.RequestModel.ToXml());

                startTransCommand.SendCommand();

            });

            var isSuccess = ResponseHandler.CheckForError(startTransCommand.Response, settingsService, _pluginLogger);
            _pluginLogger.Log(LoggingLevel.INFO, "StartTransaction response:\n" + startTransCommand.Response.RowData);

            return isSuccess;
        }

        /// <summary>
        /// Closes session
        /// </summary>
        /// <returns></returns>
        public async Task<bool> FinishTransaction()
        {
            var finishTransCommand = new FINISH_TRANSACTION();

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "FinishTransaction request:\n" + finishTransCommand.RequestModel.ToXml());

                finishTransCommand.SendCommand();
                
            });

            var isSuccess = ResponseHandler.CheckForError(finishTransCommand.Response, settingsService, _pluginLogger);
            _pluginLogger.Log(LoggingLevel.INFO, "FinishTransaction response:\n" + finishTransCommand.Response.RowData);

            return isSuccess;
        }

        /// <summary>
        /// Sends Z-Report command to terminal
        /// </summary>
        /// <returns></returns>
        public async Task<ReportResponse> EndofDayTransaction(int receiptWidth)
        {
            // The batch id is read from the key-value store under the name of ParamName.BatchId
            // when the command is built, so it must be stored before the end-of-day report is
            // requested.
            var endOfDayCommand = new EOD(keyValueStoreService.GetInt(ParamName.BatchId.ToString()));

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "EndofDayTransaction request:\n" + endOfDayCommand.RequestModel.ToXml());

                endOfDayCommand.SendCommand();
               
            });

            // The check result is ignored; ProcessZReport always receives the response and formats
            // the report to receiptWidth.
            ResponseHandler.CheckForError(endOfDayCommand.Response, settingsService, _pluginLogger);
            _pluginLogger.Log(LoggingLevel.INFO, "EndofDayTransaction response:\n" + endOfDayCommand.Response.RowData);

            return ResponseHandler.ProcessZReport(endOfDayCommand.Response, receiptWidth, _pluginLogger);
        }

        /// <summary>
        /// Sends Signature command to terminal
        /// </summary>
        /// <returns></returns>
        public async Task<Signature> SignatureCapture(string displayText)
        {
            // As in EndofDayTransaction, the error check does not stop conversion, and
            // ProccesSignature receives the response either way.
            var signatureCommand = new SIGNATURE(60, displayText);

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Signature request:\n" + signatureCommand.RequestModel.ToXml());

                signatureCommand.SendCommand();
                
            });

            ResponseHandler.CheckForError(signatureCommand.Response, settingsService, _pluginLogger);
            _pluginLogger.Log(LoggingLevel.INFO, "Signature response:\n" + signatureCommand.Response.RowData);

            return ResponseHandler.ProccesSignature(signatureCommand.Response);
        }

        /// <summary>
        /// Sends read card command to terminal
        /// </summary>
        /// <returns></returns>
        public async Task<ReaderResponse> ReadCardDataAsync(ReaderRequest request)
        {
            // Any read type other than MSR is rejected before a command is built or anything is
            // sent to the terminal.
            if (request.ReadType != ReadType.MSR)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Only MSR card reading is supported by Ixdara Israel");
                throw new EAException(EAException.EAErrorCode.NotSupported, "Only MSR card reading is supported by Ixdara Israel.");
            }

            var readCardDataCommand = new CARD_DATA(20, request.DisplayText, "0");

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + readCardDataCommand.RequestModel.ToXml());

                readCardDataCommand.SendCommand();

            });

            // The check's outcome is not used, and the response goes to ProcessReaderResponse
            // either way.
            ResponseHandler.CheckForError(readCardDataCommand.Response, settingsService, _pluginLogger);

            _pluginLogger.Log(LoggingLevel.INFO, "\n" + readCardDataCommand.Response.RowData.ToString());

            return ResponseHandler.ProcessReaderResponse(readCardDataCommand.Response);
        }

        /// <summary>
        /// Sends cancel command to terminal
        /// </summary>
        /// <returns></returns>
        public async Task Cancel()
        {
            // Only the send is awaited; the response is neither checked nor logged, so callers get
            // no sign of whether the cancel was accepted.
            var cancelCommand = new CANCEL();
            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Cancel request:\n" + cancelCommand.RequestModel.ToXml());
                cancelCommand.SendCommand();
            });
        }
        
        /// <summary>
        /// Gets the card details
        /// </summary>
        /// <returns></returns>
        public async Task<Dictionary<string, string>> ProcessCardDetails()
        {
            // This status query runs synchronously on the caller's thread before any awaited work,
            // and a closed session ends the method with an exception.
            if (!IsSessionOpen())
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "No session active");
                throw new EFTException(EFTException.EFTErrorCode.InvalidOperation, "No session active");
            }

            // Discovery must run before authorization; the two parameterless requests from
            // RequestHandler are sent in that order and awaited one after the other.
            var discoveryCommand = RequestHandler.CreateDiscoveryRequest();

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + discoveryCommand.RequestModel.ToXml());
                discoveryCommand.SendCommand();
                // A failed check only skips logging the response text; the method still goes on to
                // authorization.
                if (ResponseHandler.CheckForError(discoveryCommand.Response, settingsService, _pluginLogger))
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "\n" + discoveryCommand.Response.RowData);
                }
            });

            var authorizeCommand = RequestHandler.CreateAuthorizeRequest();

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + authorizeCommand.RequestModel.ToXml());

                // Only the authorize request gets the configured terminal timeout; the discovery
                // request above is sent without one.
                authorizeCommand.RequestModel.SetTerminalTimeOut((int)settingsService.GetValueInt(SettingType.TimeoutValue));
                authorizeCommand.SendCommand();
                if (ResponseHandler.CheckForError(authorizeCommand.Response, settingsService, _pluginLogger))
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "\n" + authorizeCommand.Response.RowData);
                }

            });

            // Both responses are converted together, including a response whose error check
            // failed.
            return ResponseHandler.ProcessCardDetailsResponse(discoveryCommand.Response, authorizeCommand.Response);
        }

        /// <summary>
        /// Sends discovery command to terminal
        /// </summary>
        /// <returns></returns>
        public async Task<TransactionResponse> ProcessDiscovery(BaseRequest request, TransactionIdentification originalIds, TransactionType transType, string previousTransType = "")
        {
            // The original transaction ids and previousTransType are passed to RequestHandler,
            // which builds the request from them; previousTransType defaults to an empty string.
            var discoveryCommand = RequestHandler.CreateDiscoveryRequest(request, originalIds, transType, previousTransType);

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + discoveryCommand.RequestModel.ToXml());
                discoveryCommand.SendCommand();

                
            });

            var isSuccess = ResponseHandler.CheckForError(discoveryCommand.Response, settingsService, _pluginLogger);
            // On success, the response text is logged and the converter builds the result, using
            // the key-value store and the logger.
            if (isSuccess)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + discoveryCommand.Response.RowData);

                var processResponse = ResponseHandler.ProcessDiscoveryResponse(discoveryCommand.Response, request, transType, keyValueStoreService, _pluginLogger);

                return processResponse;

            }
            else
            {
                // Of the failed results, only RESULT_CODE "9999" becomes a connection exception;
                // any other failure still goes through the converter, so the caller receives a
                // TransactionResponse built from the failed reply.
                if (discoveryCommand.Response.RESULT_CODE == "9999")
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Result Code: {discoveryCommand.Response.ResultCode.ToString()}\n{discoveryCommand.Response.POS_TEXT}");
                    throw new EAException(EAException.EAErrorCode.FailedToConnect, $"Could not establish connection with the terminal");
                }
                else
                {
                    return ResponseHandler.ProcessDiscoveryResponse(discoveryCommand.Response, request, transType, keyValueStoreService, _pluginLogger);
                }
            }
        }

        /// <summary>
        /// Sends authorize command to terminal
        /// </summary>
        /// <returns></returns>
        public async Task<TransactionResponse> ProcessAuthorize(BaseRequest request, TransactionIdentification LastOriginalIds, Installments installments, TransactionType transType, string creditTerm = "", string previousTransType = "")
        {
            // The installments, the credit term and the previous type are passed to RequestHandler
            // to build the request; creditTerm and previousTransType default to empty strings.
            var authorizeCommand = RequestHandler.CreateAuthorizeRequest(request, LastOriginalIds, installments, transType, creditTerm, previousTransType);

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + authorizeCommand.RequestModel.ToXml());

                // As in ProcessCardDetails, the configured timeout is set on the authorize request
                // just before sending.
                authorizeCommand.RequestModel.SetTerminalTimeOut((int)settingsService.GetValueInt(SettingType.TimeoutValue));
                authorizeCommand.SendCommand();
            });

            // The check runs only when a response object exists, and its verdict is not kept.
            if (authorizeCommand.Response != null)
            {
                var isSuccess = ResponseHandler.CheckForError(authorizeCommand.Response, settingsService, _pluginLogger);
            }
            
            _pluginLogger.Log(LoggingLevel.INFO, "\n" + authorizeCommand.Response.RowData.ToString());

            // The converter receives the settings and the key-value store as well as the response,
            // so the outcome is decided there and not by the check above.
            var processResponse = ResponseHandler.ProcessAuthorizeResponse(authorizeCommand.Response, request, transType, settingsService, keyValueStoreService, _pluginLogger);

            return processResponse;
        }

        /// <summary>
        /// Sends transaction details command to terminal
        /// </summary>
        /// <returns></returns>
        public async Task<TransactionResponse> ProcessGetTransaction()
        {
            // The transaction is identified by the EFT transaction id stored in the key-value
            // store, with an empty value for the other identifier.
            var getTransDetailsCommand = new GET_TRANS_DETAILS(string.Empty, keyValueStoreService.GetString(ParamName.EFTTransactionId.ToString()));

            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + getTransDetailsCommand.RequestModel.ToXml());

                getTransDetailsCommand.SendCommand();
                
            });

            // The check's verdict is unused; ProcessLastTransactionResponse builds the result from
            // the response in every case.
            var isSuccess = ResponseHandler.CheckForError(getTransDetailsCommand.Response, settingsService, _pluginLogger);
            _pluginLogger.Log(LoggingLevel.INFO, getTransDetailsCommand.Response.RowData);

            var processResponse = ResponseHandler.ProcessLastTransactionResponse(getTransDetailsCommand.Response, keyValueStoreService, _pluginLogger);

            return processResponse;
        }

        /// <summary>
        /// Gets transaction by id
        /// </summary>
        /// <param name="eftTransactionId"></param>
        /// <param name="additionalId"></param>
        /// <returns></returns>
        public async Task<GET_TRANS_DETAILS> GetTransactionById(string eftTransactionId, string additionalId)
        {
            // Unlike ProcessGetTransaction, no error check is done here, and the whole command is
            // returned so that GetCreditTerms, GetTransType and GetInstallments can each read its
            // response.
            var getTransDetailsCommand = new GET_TRANS_DETAILS(additionalId, eftTransactionId);
            await Task.Run(() =>
            {
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + getTransDetailsCommand.RequestModel.ToXml());
                getTransDetailsCommand.SendCommand();
                _pluginLogger.Log(LoggingLevel.INFO, getTransDetailsCommand.Response.RowData);
            });

            return getTransDetailsCommand;
        }

        /// <summary>
        /// Gets credit term information from a transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="eftTransactionId"></param>
        /// <returns></returns>
        public string GetCreditTerms(GET_TRANS_DETAILS transaction, string eftTransactionId)
        {
            // The result stays "" when the response is not successful; when it is, the ?. chain
            // yields null if the list is missing or no entry has a matching TRANS_ID.
            var creditTerm = "";

            if (transaction.Response.IsSuccess)
            {
                // Find returns the first entry whose TRANS_ID matches; for example, with entries
                // "A" and "B" and id "B", B's CREDIT_TERMS is returned.
                creditTerm = transaction.Response.TRANSACTIONS?.Trans_details?.Find(t => t.TRANS_ID == eftTransactionId)?.CREDIT_TERMS;
            }

            return creditTerm;
        }

        /// <summary>
        /// Gets transaction type from a transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="eftTransactionId"></param>
        /// <returns></returns>
        public string GetTransType(GET_TRANS_DETAILS transaction, string eftTransactionId)
        {
            // The empty, null and first-match rules are the same as in GetCreditTerms, applied to
            // the TRAN_TYPE field.
            var transType = "";

            if (transaction.Response.IsSuccess)
            {
                transType = transaction.Response.TRANSACTIONS?.Trans_details?.Find(t => t.TRANS_ID == eftTransactionId)?.TRAN_TYPE;
            }

            return transType;
        }

        /// <summary>
        /// Gets installments information from a transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="eftTransactionId"></param>
        /// <returns></returns>
        public Installments GetInstallments(GET_TRANS_DETAILS transaction, string eftTransactionId)
        {
            // A new Installments is returned even when the response failed or nothing matched, so
            // callers get default values rather than null.
            var installments = new Installments();

            if (transaction.Response.IsSuccess)
            {
                // Each of the three fields looks up the entry again and is parsed on its own; a
                // missing or unparsable value, which TryParse reports as false, leaves that
                // property at its default.
                if (int.TryParse(transaction.Response.TRANSACTIONS?.Trans_details?.Find(t => t.TRANS_ID == eftTransactionId)?.PAYMENTS_NUMBER, out int number))
                {
                    installments.NumberOfInstallments = number;
                }

                // Both amounts go through decimal.TryParse with the current culture; for example,
                // PAYMENTS_NUMBER "3", FIRST_PAYMENT_AMOUNT "100.50" and an empty
                // NEXT_PAYMENT_AMOUNT set the count to 3 and FirstAmount to 100.50, and leave
                // OtherAmount unset.
                if (decimal.TryParse(transaction.Response.TRANSACTIONS?.Trans_details?.Find(t => t.TRANS_ID == eftTransactionId)?.FIRST_PAYMENT_AMOUNT, out decimal first))
                {
                    installments.FirstAmount = first;
                }

                if (decimal.TryParse(transaction.Response.TRANSACTIONS?.Trans_details?.Find(t => t.TRANS_ID == eftTransactionId)?.NEXT_PAYMENT_AMOUNT, out decimal other))
                {
                    installments.OtherAmount = other;
                }
            }

            return installments;
        }

        /// <summary>
        /// Determines whether session is open or not
        /// </summary>
        /// <returns></returns>
        private bool IsSessionOpen()
        {
            // This blocks the caller while the command is sent, and the response is not passed to
            // CheckForError; the request is logged only after sending.
            var statusCommand = new STATUS();
            statusCommand.SendCommand();
            _pluginLogger.Log(LoggingLevel.INFO, "\n" + statusCommand.RequestModel.ToXml());

            // A session counts as open only when IS_SESSION_OPEN is exactly "1"; any other value,
            // including an empty one, counts as closed.
            return statusCommand.Response.IS_SESSION_OPEN == "1";
        }
    }
}
