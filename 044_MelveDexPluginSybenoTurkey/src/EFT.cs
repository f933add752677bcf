using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Sybeno.Turkey.Communication;

namespace MelveDex.Plugin.Sybeno.Turkey
{
    /// <summary>
    /// Payment, report, session and transaction-detail operations, all routed through the owning
    /// EAManagement's DAL. The flags below are constants: only vouchers and installments entered on
    /// the PED are advertised.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport, ISession, ITransactionDetails
    {
        /// <summary>
        /// Feature flag for POS cashback transactions
        /// </summary>
        public bool IsCashbackFromPOS => false;

        /// <summary>
        /// Feature flag for on-device cashback transactions
        /// </summary>
        public bool IsCashbackOnTerminal => false;

        /// <summary>
        /// Feature flag for POS tip value prompt
        /// </summary>
        public bool IsTipFromPOS => false;

        /// <summary>
        /// Feature flag for on-device tip value prompt
        /// </summary>
        public bool IsTipOnTerminal => false;

        /// <summary>
        /// Feature flag for surcharge value
        /// </summary>
        public bool IsSurchargeFromPOS => false;

        /// <summary>
        /// Feature flag for tax value
        /// </summary>
        public bool IsTaxFromPOS => false;

        /// <summary>
        /// Feature flag for POS manual entry of card
        /// </summary>
        public bool IsManualEntryFromPOS => false;

        /// <summary>
        /// Feature flag for POS MOTO eCommerce
        /// </summary>
        public bool IsMOTOFromPOS => false;

        /// <summary>
        /// Feature flag for value of token in response
        /// </summary>
        public bool IsTokenInResponse => false;

        /// <summary>
        /// Feature flag for token EFT
        /// </summary>
        public bool IsTokenEFT => false;

        /// <summary>
        /// Feature flag for referenced refund transactions
        /// </summary>
        public bool IsReferencedRefund => false;

        /// <summary>
        /// Feature flag for standalone refund transactions 
        /// </summary>
        public bool IsStandaloneRefund => false;

        /// <summary>
        /// Feature flag for product-level transaction blocking
        /// </summary>
        public bool IsProductLevelBlocking => false;

        /// <summary>
        /// Feature flag for void of any (card) transaction
        /// </summary>
        public bool IsVoidAny => false;

        /// <summary>
        /// Feature flag for the support of vouchers
        /// </summary>
        public bool IsVoucher => true;

        /// <summary>
        /// Feature flag for including the receipt in response
        /// </summary>
        public bool IsReceiptInResponse => false;

        /// <summary>
        /// Feature flag for supported void handling as refund
        /// </summary>
        public bool IsVoidHandledAsRefund => false;

        /// <summary>
        /// Feature flag for supporting the force flag on transactions
        /// </summary>
        public bool IsForceFlagPossible => false;

        /// <summary>
        /// Feature Flag for installment count from POS
        /// </summary>
        public bool IsInstallmentFromPOS => false;

        /// <summary>
        /// Feature Flag for installment count from PED
        /// </summary>
        public bool IsInstallmentFromPED => true;

        #region EventHandler

        /// <summary>
        /// Occurs when progress information has been available.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        #endregion

        private readonly EAManagement eam;

        private readonly PluginLogger _pluginLogger;

        public EFT(EAManagement eam)
        {
            this.eam = eam;
            // Shares the owner's logger so all entries from this plugin go to the same log
            // service.
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Performs a purchase on the card payment terminal.
        /// </summary>
        /// <param name="purchaseRequest">Valid purchase request.</param>
        /// <returns>Task containing a transaction response.</returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseAsync()");

            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseRequest: " + purchaseRequest.ToString());
            
            // Raised before validation, so the UI shows progress even for a request that is then
            // rejected.
            ProgressUpdate?.Invoke("Payment in progress");

            return await Task.Run(() =>
            {
                try
                {
                    // Validation runs inside the try. Only EFTException and EAException are
                    // handled here; anything else propagates as thrown.
                    RequestHandler.ValidateRequest(purchaseRequest);
                    // The configured terminal ID is read from settings on every payment, so edits
                    // take effect without reinitialising.
                    TransactionResponse ret = eam.DAL.GetPayment(purchaseRequest, TransactionType.Purchase, eam.GetSettingsService().GetValueString(SettingType.TerminalID));
                    _pluginLogger.Log(LoggingLevel.DEBUG, "TransactionResponse: " + ret.ToString());
                    ProgressUpdate?.Invoke("Payment approved");
                    
                    return ret;
                }
                catch (EFTException)
                {
                    throw;
                }
                catch (EAException ex)
                {
                    // Only connection errors flip the status to DISCONNECTED. Other terminal
                    // errors leave it unchanged.
                    if (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect)
                    {
                        eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                    }
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Performs a void on the card payment terminal.
        /// </summary>
        /// <param name="voidRequest">Valid void request.</param>
        /// <returns>Task containing a transaction response.</returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidAsync()");



            // Void follows the same flow as purchase, but logs the response only after the
            // approval progress message.
            ProgressUpdate?.Invoke("Void in progress");

            return await Task.Run(() =>
            {
                TransactionResponse response;
                try
                {
                    RequestHandler.ValidateRequest(voidRequest);
                    response = eam.DAL.GetPayment(voidRequest, TransactionType.Void, eam.GetSettingsService().GetValueString(SettingType.TerminalID));
                    
                    ProgressUpdate?.Invoke("Void approved");
                }
                catch (EFTException)
                {
                    throw;
                }
                catch (EAException ex)
                {
                    if (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect)
                    {
                        eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                    }
                    throw ex;
                }
                // Reached only when GetPayment returned, so response is always assigned here.
                _pluginLogger.Log(LoggingLevel.DEBUG, "TransactionResponse: " + response.ToString());
                return response;
            });
        }

        /// <summary>
        /// Performs a refund on the card payment terminal.
        /// </summary>
        /// <param name="refundRequest"></param>
        /// <returns>Task containing a transaction response.</returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundAsync()");

            // Refund uses the same DAL call as purchase and void; only the transaction type
            // differs.
            ProgressUpdate?.Invoke("Refund in progress");

            return await Task.Run(() =>
            {
                TransactionResponse response;
                try
                {
                    RequestHandler.ValidateRequest(refundRequest);
                    response = eam.DAL.GetPayment(refundRequest, TransactionType.Refund, eam.GetSettingsService().GetValueString(SettingType.TerminalID));

                    ProgressUpdate?.Invoke("Refund approved");
                }
                catch (EFTException)
                {
                    throw;
                }
                catch (EAException ex)
                {
                    if (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect)
                    {
                        eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                    }
                    throw ex;
                }
                _pluginLogger.Log(LoggingLevel.DEBUG, "TransactionResponse: " + response.ToString());
                return response;
            });
        }

        /// <summary>
        /// Retrieves the last transaction record of the card payment terminal.
        /// </summary>
        /// <returns>Task containing a transaction response.</returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetTransactionAsync()");
            try
            {
                return await Task.Run(() =>
                {
                    return eam.DAL.GetTransaction("");
                });
            }
            catch (EFTException)
            {
                throw;
            }
            catch (EAException ex)
            {
                if (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect)
                {
                    eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Retrieves the raw transaction data of the last transaction of the card payment terminal in the format of the respective device.
        /// </summary>
        /// <returns>Task containing a string.</returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");
            
            // Thrown directly instead of returning a faulted task, so callers see it at the call
            // itself, not at await.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "GetLastRawTransactionData is not supported in SybenoTurkey");
        }

        /// <summary>
        /// Starts a session.
        /// </summary>
        /// <param name="transactionId">Id of the session.</param>
        /// <returns></returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task<SessionResponse> StartSessionAsync(string transactionId)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "StartSessionAsync()");

            return await Task.Run(() =>
            {
                try
                {
                    ProgressUpdate?.Invoke("Starting session");
                    // An EFTException becomes FAIL. Other exception types propagate to the caller.
                    eam.DAL.StartTransaction();
                    return SessionResponse.Success;
                }
                catch (EFTException)
                {
                    return SessionResponse.StartingSessionUnsuccessful;
                }
            });
        }

        /// <summary>
        /// Finishes a session.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task<SessionResponse> FinishSessionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "FinishSessionAsync()");
            return await Task.Run(() =>
            {
                try
                {
                    ProgressUpdate?.Invoke("Finishing session");
                    // Failures map to ERROR here, not FAIL as in StartSessionAsync, so callers can
                    // tell the two apart.
                    eam.DAL.FinishTransaction();
                    return SessionResponse.Success;
                }
                catch (EFTException)
                {
                    return SessionResponse.FinishSessionUnsuccessful;
                }
            });  
        }

        /// <summary>
        /// Maps the platform's transaction type to a ticket type. VOID and REFUND both map to
        /// TInfo, which SetTransactionType treats as "no header". Any unlisted type throws
        /// OPERATION_NOT_SUPPORTED.
        /// </summary>
        private TTicketType GetTransactionType(TransactionType type)
        {
            switch (type)
            {
                case TransactionType.Purchase:
                    return TTicketType.TProcessSale;
                case TransactionType.CreditNote:
                    return TTicketType.TGiderPusulasi;
                case TransactionType.Invoice:
                    return TTicketType.TInvoice;
                case TransactionType.Void:
                case TransactionType.Refund:
                    return TTicketType.TInfo;
                default:
                    throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"Transaction type '{type}' is not supported in Sybeno Turkey");
            }
        }
        /// <summary>
        /// Performs an X report.
        /// </summary>
        /// <returns>Task containing a report response.</returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetXReportAsync()");
            try
            {
                // The admin password is read from settings on each report call.
                ProgressUpdate?.Invoke("Processing X report");
                return await Task.Run(() =>
                {
                    return new ReportResponse
                    {
                        Receipt = eam.DAL.XReport(eam.GetSettingsService().GetValueString(SettingType.Password))
                    };
                });

            }
            catch (EAException ex)
            {
                if (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect)
                {
                    eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                }
                throw ex;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EngineException("Error processing X report: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Performs a Z report.
        /// </summary>
        /// <returns>Task containing a report response.</returns>
        /// <exception cref="MelveDex.Domain.EngineException">Thrown when an internal error occurred.</exception>
        /// <exception cref="EAException">Thrown when an error with the EA occurred.</exception>
        /// <exception cref="EFTException">Thrown when an error with the payment device occurred.</exception>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetZReportAsync()");
            try
            {
                // A Z report uses the same admin password setting as the X report.
                ProgressUpdate?.Invoke("Processing Z report");
                return await Task.Run(() =>
                {
                    return new ReportResponse
                    {
                        Receipt = eam.DAL.ZReport(eam.GetSettingsService().GetValueString(SettingType.Password))
                    };
                    
                });
              
            }
            catch (EAException ex)
            {
                if (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect)
                {
                    eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                }
                throw ex;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EngineException("Error processing Z report: " + ex.Message, ex);
            }
        }

        public async Task SendTransactionDetails(TransactionDetails request)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "SendTransactionDetails()");
            try
            {
                ProgressUpdate?.Invoke("Preparing online invoice");
                await Task.Run(() =>
                {
                    // The platform's details are converted by RequestHandler before reaching the
                    // terminal.
                    eam.DAL.SetOnlineInvoice(RequestHandler.GetOnlineInvoiceInfo(request));
                });

            }
            catch (EAException ex)
            {
                if (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect)
                {
                    eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                }
                throw ex;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EngineException("Error sending transaction details: " + ex.Message, ex);
            }
        }

        public async Task SendCreditNoteDetails(CreditNoteDetails request)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "SendCreditNoteDetails()");
            try
            {
                ProgressUpdate?.Invoke("Preparing credit note");
                await Task.Run(() =>
                {
                    // The credit note is built by RequestHandler from the platform request, then
                    // sent as one DAL call.
                    eam.DAL.SendCreditNote(RequestHandler.GetCreditNoteRequest(request));
                });

            }
            catch (EAException ex)
            {
                if (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect)
                {
                    eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                }
                throw ex;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EngineException("Error sending credit note details: " + ex.Message, ex);
            }
        }
        public async Task SetTransactionType(TransactionType transactionType)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "SendTransactionDetails()");
            try
            {
                ProgressUpdate?.Invoke("Preparing online invoice");
                await Task.Run(() =>
                {
                    TTicketType type = GetTransactionType(transactionType);
                    // For void and refund no ticket header is written; the terminal keeps its
                    // current ticket.
                    if (type != TTicketType.TInfo)
                    {
                        eam.DAL.SetTicketHeader(type);
                    }
                    
                });

            }
            catch (EAException ex)
            {
                if (ex.ErrorCode == EAException.EAErrorCode.FailedToConnect)
                {
                    eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                }
                throw ex;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EngineException("Error while setting transaction type: " + ex.Message, ex);
            }
        }
    }
}
