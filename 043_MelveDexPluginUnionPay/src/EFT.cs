/*
 * Runs the UnionPay payment plugin's purchases, refunds, voids, transaction lookups, raw data
 * fetches and Z-reports, each on a thread-pool task. Each task builds a char request with
 * RequestHandler and passes it to DAL.bankall with a 2048-byte reply buffer. The buffer is then
 * turned into a result by ResponseHandler, UnionResponse or ReceiptHandler. Card and QR tender
 * share the public purchase, refund and void entry points, which branch to private QR methods when
 * the request's TenderType is QR. Transaction results get their TransactionType set and are then
 * passed, together with this instance, to TransactionResponseValidationService. The working
 * methods log through the one PluginLogger taken from the EAManagement given to the constructor,
 * and exceptions outside the EngineException family are wrapped in an EFTException with code
 * Unknown.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.UnionPay {
    /// <summary>
    /// One object implements all these interfaces, so the instance that answers feature-flag
    /// queries is the same one passed as itself to the validation service after each transaction.
    /// </summary>
    public class EFT: IEFT, IPayFeatureFlag, IPED, IReport, IQR, IGetTransaction {
        private readonly EAManagement _eam;
        /// <summary>
        /// Shared by every call on this instance; its underlying Logger is also handed out through
        /// GetLogHandle to the validation service.
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Constant capability answers that never depend on device state: cashback, tip, surcharge,
        /// tax, manual entry, MOTO, tokens, installments, vouchers and product-level blocking are
        /// all reported as unsupported.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        /// <summary>
        /// Both referenced and standalone refunds are accepted; RefundAsync forwards the request
        /// without checking which of the two kinds it is.
        /// </summary>
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoidAny => true;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        /// <summary>
        /// False matches VoidAsync, which builds a dedicated void request rather than sending a
        /// refund.
        /// </summary>
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;
        /// <summary>
        /// The accessors discard the handler, so subscribing has no effect and no progress update
        /// can ever be raised to a subscriber.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate { add {} remove {} }

        /// <summary>
        /// The logger is read once here and kept, so every later call logs through the same
        /// instance that eam exposed at construction.
        /// </summary>
        public EFT(EAManagement eam) {
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
        }
        
        /// <summary>
        /// Purchase execution
        /// </summary>
        /// <exception cref="EFTException">On null request and some other issue</exception>
        /// <exception cref="EFTArgumentException">If wrong parameters are sent in the request</exception>
        /// <exception cref="EFTInitializationException">If the device is not initialized properly</exception>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest) {
                        
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            
            try {
                // A QR purchase needs the scanned code, and the check comes before any device
                // call, so a null or empty QRCode never reaches DAL.bankall.
                if (purchaseRequest.TenderType == TenderType.QR) {
                    if (string.IsNullOrEmpty(purchaseRequest.QRCode)){
                        _pluginLogger.Log(LoggingLevel.ERROR, "QR code is missing in the purchase request");
                        throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.QRCode, "QR code is missing in the request");
                    }
                    
                    // Awaited inside this try, so a failure in the task that QRPurchaseAsync
                    // returns unawaited still reaches the catch blocks below.
                    return await QRPurchaseAsync(purchaseRequest);
                }
                
                // The device exchange blocks the calling thread, so it runs on a thread-pool task;
                // awaiting it keeps its exceptions inside this try.
                return await Task<TransactionResponse>.Run(() => {
                    // Call in request handler
                    char[] request = RequestHandler.CreatePurchaseRequest(purchaseRequest, _pluginLogger);
                    
                    // Call the bankall dll
                    byte[] response = new byte[2048];
                    // The reply buffer has a fixed size of 2048 bytes, and ProcessResponse reads
                    // the reply from it afterwards.
                    DAL.bankall(request, response);
                    
                    // call in response handler
                    var result = ResponseHandler.ProcessResponse(response, purchaseRequest, _pluginLogger, false);
                    // ProcessResponse is not told the kind of transaction, so the kind is set
                    // here, and validation then checks against the same type.
                    result.TransactionType = TransactionType.Purchase;
                    
                    // Validate transaction response
                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                    
                    return result;
                });
            } catch (EngineException e) {
                // EngineException and its subclasses are logged and rethrown unchanged, so their
                // own error codes reach the caller.
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purhcase: " + e.Message);
                throw;
            } catch (Exception e) {
                // Any other exception is logged and wrapped as EFTException with code Unknown,
                // with the original kept as the inner exception.
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purhcase: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }
        
        /// <exception cref="EFTException">On null request and some other issue</exception>
        /// <exception cref="EFTArgumentException">If wrong parameters are sent in the request</exception>
        /// <exception cref="EFTInitializationException">If the device is not initialized properly</exception>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest) {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            
            try {
                // QR refunds go straight to QRRefundAsync; the card path below is used for every
                // other tender type.
                if (refundRequest.TenderType == TenderType.QR) {
                    return await QRRefundAsync(refundRequest);
                }
                
                // Same sequence as the card purchase: build the request, exchange it with the
                // device, decode the reply, set the kind, then validate.
                return await Task<TransactionResponse>.Run(() => {
                    // Call in request handler
                    // Call the bankall dll
                    // call in response handler
                    char[] request = RequestHandler.CreateRefundRequest(refundRequest, _pluginLogger);
                    byte[] response = new byte[2048];
                    DAL.bankall(request, response);
                    
                    var result = ResponseHandler.ProcessResponse(response, refundRequest, _pluginLogger, false);
                    // Overwrites whatever ProcessResponse set, so the result is always reported
                    // and validated as a Refund.
                    result.TransactionType = TransactionType.Refund;
                    
                    // Validate transaction response
                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                    
                    return result;
                });
            } catch (EngineException e) {
                // Engine exceptions are rethrown untouched; only other failures are wrapped below.
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + e.Message);
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }
        
        /// <exception cref="EFTException">On null request and some other issue</exception>
        /// <exception cref="EFTArgumentException">If wrong parameters are sent in the request</exception>
        /// <exception cref="EFTInitializationException">If the device is not initialized properly</exception>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest) {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            
            try {
                // QR voids are handed to QRVoidAsync, and the task it returns is awaited here so
                // that its failures land in these handlers.
                if (voidRequest.TenderType == TenderType.QR) {
                    return await QRVoidAsync(voidRequest);
                }
                
                return await Task<TransactionResponse>.Run(() => {
                    // Call in request handler
                    // Call the bankall dll
                    // call in response handler
                    char[] request = RequestHandler.CreateVoidRequest(voidRequest, _pluginLogger);
                    byte[] response = new byte[2048];
                    // The void request goes through the same device call and reply buffer as
                    // purchase and refund, not through a refund request.
                    DAL.bankall(request, response);
                    
                    var result = ResponseHandler.ProcessResponse(response, voidRequest, _pluginLogger, false);
                    // Marked as Void before validation, which is told the same type.
                    result.TransactionType = TransactionType.Void;
                    
                    // Validate transaction response
                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                    
                    return result;
                });
            } catch (EngineException e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + e.Message);
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        /// <summary>
        /// Builds the same reprint request as GetLastRawTransactionDataAsync and
        /// PrinterService.PrintAsync, but decodes the reply into a TransactionResponse instead of
        /// returning raw text.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync() {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            
            try {
                return await Task<TransactionResponse>.Run(() => {
                    // Call in request handler
                    char[] request = RequestHandler.CreateReprintRequest(_pluginLogger);
                    
                    // Call the bankall dll
                    byte[] response = new byte[2048];
                    DAL.bankall(request, response);
                    
                    // Create dummy purchase request
                    PurchaseRequest dummyPurchaseRequest = new PurchaseRequest();
                    // ProcessResponse takes an originating request; here one is built carrying
                    // only an amount breakdown in CNY and an empty transaction id, because this
                    // lookup has no caller request.
                    dummyPurchaseRequest.AmountBreakdown = new AmountBreakdown();
                    dummyPurchaseRequest.AmountBreakdown.CurrencyCode = CurrencyCode.CNY;
                    dummyPurchaseRequest.TransactionId = string.Empty;
                    
                    // call in response handler
                    var result = ResponseHandler.ProcessResponse(response, dummyPurchaseRequest, _pluginLogger, false);
                    // Overwrites whatever ProcessResponse set, so the last transaction is always
                    // reported and validated as a Purchase.
                    result.TransactionType = TransactionType.Purchase;
                    
                    // Validate transaction response
                    TransactionResponseValidationService.ValidateTransactionResponse(result, result.TransactionType, this, _pluginLogger.GetLogHandle());
                    
                    return result;
                });
            } catch (EngineException e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransactionAsync: " + e.Message);
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransactionAsync: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification transactionIdentification) {
            _pluginLogger.Log(LoggingLevel.INFO, "GetTransactionAsync()");
            
            try {
                return await Task.Run(() => {
                    // Checked inside the task before any device call; the thrown exception comes
                    // out through the await and the catch blocks below.
                    if (string.IsNullOrEmpty(transactionIdentification.TransactionId)) {
                        _pluginLogger.Log(LoggingLevel.ERROR, "TransactionId is null or empty");
                        throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TransactionId, "Transaciton ID is null or empty. Please send in a Transaction ID when calling GetTransaction()");
                    }
                    
                    // Call in request handler
                    char[] request = RequestHandler.CreateGetTransactionRequest(transactionIdentification, _pluginLogger);
                    
                    // Call the bankall dll
                    byte[] response = new byte[2048];
                    DAL.bankall(request, response);
                    
                    // Create dummy purchase request
                    PurchaseRequest dummyPurchaseRequest = new PurchaseRequest();
                    dummyPurchaseRequest.AmountBreakdown = new AmountBreakdown();
                    // As in GetLastTransactionAsync, the request given to ProcessResponse carries
                    // only CNY and an empty transaction id.
                    dummyPurchaseRequest.AmountBreakdown.CurrencyCode = CurrencyCode.CNY;
                    dummyPurchaseRequest.TransactionId = string.Empty;
                    
                    // The QR flag comes from the caller's AdditionalId. For example, "123QR" gives
                    // true, "123" gives false, and a null id gives false because ?. yields null,
                    // which is not equal to true.
                    bool qr = transactionIdentification.AdditionalId?.Contains("QR") == true;
                    
                    // call in response handler
                    var result = ResponseHandler.ProcessResponse(response, dummyPurchaseRequest, _pluginLogger, qr);
                    // The kind of the fetched transaction is reported as Unknown, and validation
                    // is run against Unknown rather than a specific type.
                    result.TransactionType = TransactionType.Unknown;
                    // TenderType is forced only for QR ids; for any other id it keeps whatever
                    // ProcessResponse produced.
                    if (transactionIdentification.AdditionalId?.Contains("QR") == true) {
                        result.TenderType = TenderType.QR;
                    }
                    
                    // Validate transaction response
                    TransactionResponseValidationService.ValidateTransactionResponse(result, result.TransactionType, this, _pluginLogger.GetLogHandle());
                    
                    return result;
                });
            } catch (EngineException e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransaction: " + e.Message);
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransaction: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", e);
            }
        }

        /// <summary>
        /// Sends the get-transaction request built from the identification, as GetTransactionAsync
        /// does, and returns the undecoded response text.
        /// </summary>
        public async Task<string> GetRawTransactionAsync(TransactionIdentification transactionIdentification) {
            _pluginLogger.Log(LoggingLevel.INFO, "GetRawTransactionAsync()");
            
            try {
                // Sends the same get-transaction request as GetTransactionAsync, but builds no
                // TransactionResponse and runs no validation.
                return await Task<string>.Run(() => {
                    // Call in request handler
                    // Call the bankall dll
                    // call in response handler
                    char[] request = RequestHandler.CreateGetTransactionRequest(transactionIdentification, _pluginLogger);
                    byte[] response = new byte[2048];
                    DAL.bankall(request, response);
                    // Only the FullResponse text of the wrapped buffer is used; it is logged at
                    // debug level and returned as is.
                    UnionResponse unionResponse = new UnionResponse(response, _pluginLogger);
                    
                    _pluginLogger.Log(LoggingLevel.DEBUG, "Raw reprint response: " + unionResponse.FullResponse);
                    
                    return unionResponse.FullResponse;
                });
            } catch (EngineException) {
                // Engine exceptions pass through unchanged and, unlike in the transaction methods,
                // without an error log entry.
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionDataAsync: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the raw transaction data", e);
            }
        }

        /// <summary>
        /// Last raw transaction data
        /// </summary>
        /// <exception cref="EFTException">Throws exception on errors</exception>
        public async Task<string> GetLastRawTransactionDataAsync() {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            
            try {
                return await Task<string>.Run(() => {
                    // Call in request handler
                    // Call the bankall dll
                    // call in response handler
                    char[] request = RequestHandler.CreateReprintRequest(_pluginLogger);
                    byte[] response = new byte[2048];
                    DAL.bankall(request, response);
                    UnionResponse unionResponse = new UnionResponse(response, _pluginLogger);
                    
                    _pluginLogger.Log(LoggingLevel.DEBUG, "Raw reprint response: " + unionResponse.FullResponse);
                    
                    return unionResponse.FullResponse;
                });
            } catch (EngineException) {
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionDataAsync: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        /// <summary>
        /// Not async, so the exception is thrown directly at the call site instead of being stored
        /// in a returned task.
        /// </summary>
        public Task<ReportResponse> XReportAsync() {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "X-report is not supported in UnionPay, only Z-report is supported.");
        }

        /// <exception cref="EFTException">On null request and some other issue</exception>
        /// <exception cref="EFTArgumentException">If wrong parameters are sent in the request</exception>
        /// <exception cref="EFTInitializationException">If the device is not initialized properly</exception>
        public async Task<ReportResponse> ZReportAsync() {
            // The task is awaited, so failures inside it reach these catch blocks too.
            _pluginLogger.Log(LoggingLevel.INFO, "GetZReportAsync()");
            
            try {
                // Runs two device exchanges in sequence, card then QR, and merges both receipts
                // into one report.
                return await Task<ReportResponse>.Run(() => {
                    // First exchange: the card Z-report request, with the reply kept in hostData
                    // for validation.
                    char[] create = RequestHandler.CreateZReportRequest(_pluginLogger);
                    ReportResponse response;
                    byte[] hostData = new byte[2048];
                    DAL.bankall(create, hostData);
                    // GetZReport takes only the logger, not hostData, so its result depends on
                    // when it is called; it runs right after the card exchange and again after the
                    // QR exchange.
                    response = ReceiptHandler.GetZReport(_pluginLogger);
                                        
                    // Second exchange: the QR Z-report, with its own buffer, so the card reply in
                    // hostData is kept for validation.
                    char[] createQR = RequestHandler.CreateQRZReportRequest(_pluginLogger);
                    ReportResponse responseQR;
                    byte[] hostDataQR = new byte[2048];
                    DAL.bankall(createQR, hostDataQR);
                    responseQR = ReceiptHandler.GetZReport(_pluginLogger);

                    // Runs only after both exchanges have finished, and receives both raw replies
                    // together.
                    ResponseHandler.ValidateZReportResponse(hostData, hostDataQR, _pluginLogger);
                    
                    // The QR receipt lines are appended after the card lines, so the returned card
                    // report carries both.
                    response.Receipt.Lines.AddRange(responseQR.Receipt.Lines);

                    _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + response.ToString());

                    return response;
                });
            } catch (EngineException e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Z-report: " + e.Message);
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Z-report: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }
        
        /// <summary>
        /// Called only from PurchaseAsync, and only after the QR code has been checked there.
        /// </summary>
        private Task<TransactionResponse> QRPurchaseAsync(PurchaseRequest purchaseRequest) {
            _pluginLogger.Log(LoggingLevel.INFO, "QRPurchaseAsync()");
            
            try {
                // Not awaited here: the returned task carries any failure to the caller's await in
                // PurchaseAsync, whose handlers log and wrap it.
                return Task<TransactionResponse>.Run(() => {
                    // Call in request handler
                    char[] request = RequestHandler.CreateQRPurchaseRequest(purchaseRequest, _pluginLogger);
                    
                    // Call the bankall dll
                    byte[] response = new byte[2048];
                    DAL.bankall(request, response);
                    
                    // Call in response handler
                    var result = ResponseHandler.ProcessResponse(response, purchaseRequest, _pluginLogger, qr: true);
                    // Marked as Purchase like the card path, so validation sees the same type for
                    // both tenders.
                    result.TransactionType = TransactionType.Purchase;
                    // ProcessResponse has already appended the "QR" marker that GetTransactionAsync
                    // and void read; a declined reply has no id, which is turned into empty.
                    if (result.Ids.AdditionalId == null) result.Ids.AdditionalId = string.Empty;
                    
                    // Validate transaction response
                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            } catch (EngineException e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in QRPurchase: " + e.Message);
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in QRPurchase: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the QR purchase", e);
            }
        }
        
        /// <summary>
        /// Called only from RefundAsync for QR tender; the request is passed on without further
        /// checks.
        /// </summary>
        private Task<TransactionResponse> QRRefundAsync(RefundRequest refundRequest) {
            _pluginLogger.Log(LoggingLevel.INFO, "QRRefundAsync()");
            
            try {
                // Returned unawaited, so failures inside surface at the await in RefundAsync.
                return Task<TransactionResponse>.Run(() => {
                    // Call in request handler
                    char[] request = RequestHandler.CreateQRRefundRequest(refundRequest, _pluginLogger);
                    // Call the bankall dll
                    byte[] response = new byte[2048];
                    DAL.bankall(request, response);
                    
                    var result = ResponseHandler.ProcessResponse(response, refundRequest, _pluginLogger, qr: true);
                    result.TransactionType = TransactionType.Refund;
                    // A null AdditionalId becomes empty before validation, as in the QR purchase.
                    if (result.Ids.AdditionalId == null) result.Ids.AdditionalId = string.Empty;
                    
                    // Validate transaction response
                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                    
                    return result;
                });
            } catch (EngineException e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in QRRefund: " + e.Message);
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in QRRefund: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the QR refund", e);
            }
        }
                    
        /// <summary>
        /// Called only from VoidAsync for QR tender, which awaits the returned task.
        /// </summary>
        private Task<TransactionResponse> QRVoidAsync(VoidRequest voidRequest) {
            _pluginLogger.Log(LoggingLevel.INFO, "QRVoidAsync()");
            
            try {
                return Task<TransactionResponse>.Run(() => {
                    // Call in request handler
                    char[] request = RequestHandler.CreateQRVoidRequest(voidRequest, _pluginLogger);
                    // Call the bankall dll
                    byte[] response = new byte[2048];
                    DAL.bankall(request, response);
                    
                    // Decoded with qr set to true, like the other QR operations.
                    var result = ResponseHandler.ProcessResponse(response, voidRequest, _pluginLogger, qr: true);
                    result.TransactionType = TransactionType.Void;
                    // As in the other QR paths, a missing AdditionalId is replaced by an empty
                    // string before validation.
                    if (result.Ids.AdditionalId == null) result.Ids.AdditionalId = string.Empty;
                    
                    // Validate transaction response
                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                    
                    return result;
                });
            } catch (EngineException e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in QRVoid: " + e.Message);
                throw;
            } catch (Exception e) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in QRVoid: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the QR transaction", e);
            }
        }
    }
}
