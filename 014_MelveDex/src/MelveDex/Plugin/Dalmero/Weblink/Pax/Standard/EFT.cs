using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Dalmero.Weblink.Pax.Standard.Com;


namespace MelveDex.Plugin.Dalmero.Weblink.Pax.Standard
{
    /// <summary>
    /// Responsibility of the EFT component is to trigger card payment operations in the accessory (for example a card payment terminal).
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport
    {
        /// <summary>
        /// Gives access to the settings, the key-value store and the DAL that EAManagement owns.
        /// </summary>
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Event raised when there is a change in the EFT progress.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Cashback requests come from Le System.
        /// </summary>
        public bool IsCashbackFromPOS => true;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Cashback requests are selected and entered on Terminal.
        /// </summary>
        public bool IsCashbackOnTerminal => true;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Tip requests come from Le System.
        /// </summary>
        public bool IsTipFromPOS => true;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Tip requests are selected and entered on Terminal.
        /// </summary>
        public bool IsTipOnTerminal => true;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Surcharge requests come from Le System.
        /// </summary>
        public bool IsSurchargeFromPOS => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Tax requests come from Le System.
        /// </summary>
        public bool IsTaxFromPOS => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Manual entry of card details are used.
        /// </summary>
        public bool IsManualEntryFromPOS => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if MOTO mode are used.
        /// </summary>
        public bool IsMOTOFromPOS => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Token is included in the Transaction response.
        /// </summary>
        public bool IsTokenInResponse => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if requests from PC use tokens.
        /// </summary>
        public bool IsTokenEFT => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Refund is based on Original Transaction Id.
        /// </summary>
        public bool IsReferencedRefund => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Refund is stand alone and does not need Original Transaction Id.
        /// </summary>
        public bool IsStandaloneRefund => true;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Void request can be to any previous transaction.
        /// </summary>
        public bool IsVoidAny => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Product Level Blocking is used (for example Bonus Alcohol flow).
        /// </summary>
        public bool IsProductLevelBlocking => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if specialized Voucher flow is used (for example Bonus).
        /// </summary>
        public bool IsVoucher => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Transaction response includes Receipt.
        /// </summary>
        public bool IsReceiptInResponse => true;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Void transactions are handled as having opposite sign (converted to refund) in the POS/Back Office.
        /// </summary>
        public bool IsVoidHandledAsRefund => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if Refund request needs to handle response codes.
        /// </summary>
        public bool IsForceFlagPossible => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if 'Installment' flow uses POS-driven Installment.
        /// </summary>
        public bool IsInstallmentFromPOS => false;

        /// <summary>
        /// Only needed for IPayFeatureFlag Interface.
        /// Defines if 'Installment' flow uses PED-driven Installment.
        /// </summary>
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Creates an instance of EFT for Communication
        /// </summary>
        /// <param name="eam">EAM instance needed as a reference for communicating</param>
        public EFT(EAManagement eam)
        {
            // Set EAM instance
            _eam = eam;

            // Shares the EAM logger, so SetLogService on the EAM also applies here.
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Called when the POS application requests a purchase for goods/services. The EFT component 
        /// shall then trigger the accessory (for instance payment terminal) to configure itself, and it shall
        /// prompt for a card to be inserted/swiped where the amount is also displayed that matches the requested
        /// amount.
        ///
        /// Once card is read it calls EAM callback method to update progress. ProgressUpdate(EFTProgress.CardRead);
        ///
        /// It then proceeds with any required POS-specific flows and/or security checks to approve the payment.
        /// 
        /// Once transaction process is finished, it tells the cash terminal to display text "Payment Completed",
        /// or the relevant error type if approval failed, and it shall exit the modally displayed state that
        /// has been requested from it.
        /// 
        /// The accessory connection state must be handled correctly, for instance if the connection breaks  due
        /// to an EngineException, once the connection is restored the EFT component must continue with the transaction
        /// to avoid a double charge.
        /// 
        /// Once transaction is completed, it sends back information to POS of the result of the transaction.
        /// 
        /// Errors shall be reported using LocalizedException instances.
        /// </summary>
        /// <param name="purchaseRequest">Data collection that holds all the relevant transaction data</param>
        /// <returns>async TransactionResponse</returns>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            // The flow has three steps: post the request, read the transaction id from the first
            // reply, then poll the get-transaction request until ProcessStatusCode returns true.
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " + purchaseRequest.ToString());
            try {

                //Get settings
                var settingsService = _eam.GetSettingsService();

                //Create classes
                var requestHandler = new RequestHandler(_eam);
                var _responseHandler = new ResponseHandler(_eam);

                //Create and send purchase request
                var message = requestHandler.CreateTransactionRequest(purchaseRequest);
                // All requests go through the EAM's DAL, which uses the current IP address and
                // port.
                var response = await _eam.dal.Send(settingsService, message);

                //Check status code response, if it's null we should expect a response which will contain a transaction id
                _responseHandler.ProcessStatusCode(response, ProgressUpdate);
                // The single-argument overload extracts only the transaction id. The two-argument
                // overload below builds the full TransactionResponse.
                var transactionId = _responseHandler.ProcessTransactionResponse(response);

                //Save transaction id
                _eam.keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), transactionId);

                //Loop waiting for response until status code is not ok and build response once it settels
                var getRequest = requestHandler.CreateGetTransactionRequest(transactionId);
                // Each pass resends the same GET and passes ProgressUpdate, so progress can be
                // reported while waiting.
                response = await _eam.dal.Send(settingsService, getRequest);
                // The loop exits only when ProcessStatusCode returns true, or when Send or
                // ProcessStatusCode throws.
                while (_responseHandler.ProcessStatusCode(response, ProgressUpdate) != true) {
                    response = await _eam.dal.Send(settingsService, getRequest);
                }

                var transactionResponse = _responseHandler.ProcessTransactionResponse(response, purchaseRequest);
                // Validation can throw. Any non-Engine exception is wrapped by the catch below.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                // EngineException passes through unchanged so the engine can resume the
                // transaction.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in purchase: " + e.Message);
                // Every other failure becomes EFTException Unknown, with the original as the inner
                // exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        /// <summary>
        /// Called when the POS application requests a refund for a previous purchase. The EFT component 
        /// shall then trigger the accessory (for instance payment terminal) to configure itself, and it shall
        /// prompt for a card to be inserted/swiped where the amount is also displayed that matches the requested
        /// amount.
        /// 
        /// Once card is read it calls EAM callback method to update progress. ProgressUpdate(EFTProgress.CardRead);
        /// 
        /// It then proceeds with any required POS-specific flows and/or security checks to approve the payment.
        /// 
        /// Once transaction process is finished, it tells the cash terminal to display text "Payment Completed",
        /// or the relevant error type if approval failed, and it shall exit the modally displayed state that
        /// has been requested from it.
        /// 
        /// The accessory connection state must be handled correctly, for instance if the connection breaks  due
        /// to an EngineException, once the connection is restored the EFT component must continue with the transaction
        /// to avoid a double charge.
        /// 
        /// Once transaction is completed, it sends back information to POS of the result of the transaction.
        /// 
        /// Errors shall be reported using LocalizedException instances.
        /// </summary>
        /// <param name="refundRequest">Data collection that holds all the relevant transaction data</param>
        /// <returns>async TransactionResponse</returns>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            // Same three-step flow as PurchaseAsync. The id is stored under the same SaleId key,
            // so a refund replaces the last purchase id.
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundRequest: " + refundRequest.ToString());

            try
            {
                //Get settings
                var settingsService = _eam.GetSettingsService();

                //Create classes
                var requestHandler = new RequestHandler(_eam);
                var _responseHandler = new ResponseHandler(_eam);

                //Create and send refund request
                var message = requestHandler.CreateTransactionRequest(refundRequest);
                var response = await _eam.dal.Send(settingsService, message);

                //Check status code response, if it's null we should expect a response which will contain a transaction id
                _responseHandler.ProcessStatusCode(response, ProgressUpdate);
                // Only the transaction id is taken from the first reply; the refund response
                // itself is built after polling.
                var transactionId = _responseHandler.ProcessTransactionResponse(response);

                //Save transaction id
                _eam.keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), transactionId);

                //Loop waiting for response until status code is not ok and build response once it settels
                var getRequest = requestHandler.CreateGetTransactionRequest(transactionId);
                response = await _eam.dal.Send(settingsService, getRequest);
                while (_responseHandler.ProcessStatusCode(response, ProgressUpdate) != true)
                {
                    response = await _eam.dal.Send(settingsService, getRequest);
                }
                
                // The refund request is passed in so the response is built against it.
                var transactionResponse = _responseHandler.ProcessTransactionResponse(response, refundRequest);
                // Validation is checked against TransactionType.Refund.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in refund: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        /// <summary>
        /// Called when the POS application requests a void. The EFT component 
        /// shall then trigger the accessory (for instance payment terminal) to configure itself, and it shall
        /// prompt for a card to be inserted/swiped where the amount is also displayed that matches the requested
        /// amount.
        /// 
        /// Once card is read it calls EAM callback method to update progress. ProgressUpdate(EFTProgress.CardRead);
        /// 
        /// It then proceeds with any required POS-specific flows and/or security checks to approve the payment.
        /// 
        /// Once transaction process is finished, it tells the cash terminal to display text "Payment Completed",
        /// or the relevant error type if approval failed, and it shall exit the modally displayed state that
        /// has been requested from it.
        /// 
        /// The accessory connection state must be handled correctly, for instance if the connection breaks  due
        /// to an EngineException, once the connection is restored the EFT component must continue with the transaction
        /// to avoid a double charge.
        /// 
        /// Once transaction is completed, it sends back information to POS of the result of the transaction.
        /// 
        /// Errors shall be reported using LocalizedException instances.
        /// </summary>
        /// <param name="voidRequest">Data collection that holds all the relevant transaction data</param>
        /// <returns>async TransactionResponse</returns>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            // Same three-step flow as PurchaseAsync. The stored SaleId is overwritten by the
            // void's id.
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidRequest: " + voidRequest.ToString());

            try
            {
                //Get settings
                var settingsService = _eam.GetSettingsService();

                //Create classes
                var requestHandler = new RequestHandler(_eam);
                var _responseHandler = new ResponseHandler(_eam);

                //Create and send void request
                var message = requestHandler.CreateTransactionRequest(voidRequest);
                // GetSettingsService returns the same instance held in settingsService.
                var response = await _eam.dal.Send(_eam.GetSettingsService(), message);

                //Check status code response, if it's null we should expect a response which will contain a transaction id
                _responseHandler.ProcessStatusCode(response, ProgressUpdate);
                var transactionId = _responseHandler.ProcessTransactionResponse(response);

                //Save transaction id
                _eam.keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), transactionId);

                //Loop waiting for response until status code is not ok and build response once it settels
                var getRequest = requestHandler.CreateGetTransactionRequest(transactionId);
                response = await _eam.dal.Send(settingsService, getRequest);
                while (_responseHandler.ProcessStatusCode(response, ProgressUpdate) != true)
                {
                    response = await _eam.dal.Send(settingsService, getRequest);
                }

                var transactionResponse = _responseHandler.ProcessTransactionResponse(response, voidRequest);
                // Validation is checked against TransactionType.Void.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in void: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        /// <summary>
        /// This method is optional.
        /// Implement it if POS has to be able to retrieve last transaction from accessory.
        ///
        /// NOTE: Only one transaction shall be kept in memory.
        /// 
        /// If returned object has millisecondsTimestamp that matches transactionId in previous Purchase/Refund/Void request then 
        /// it is recognized as a retry of completed transaction.  TransactionResponseValidation.ValidateCardSchemas() throws 
        /// EFTException.MESSAGE_DUPLICATED and handled accordingly on POS side.
        /// 
        /// Instance of TransactionResponse with the last transaction data.
        /// </summary>
        /// <returns>async TransactionResponse</returns>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            // Queries the terminal for the id saved by the most recent Purchase, Refund or Void.
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            try
            {
                //Get settings
                var settingsService = _eam.GetSettingsService();

                //Create classes
                var requestHandler = new RequestHandler(_eam);
                var _responseHandler = new ResponseHandler(_eam);

                //Fetch last transaction id
                var lastTransactionId = _eam.keyValueStoreService.GetString(SettingType.SaleId.ToString());

                //Create and send last transaction request
                var message = requestHandler.CreateGetTransactionRequest(lastTransactionId);
                // A single request with no polling, so the result reflects the terminal's state at
                // this moment.
                var response = await _eam.dal.Send(settingsService, message);

                //Check status code response and get last transaction
                _responseHandler.ProcessStatusCode(response, ProgressUpdate);

                // The original request is not kept, so an empty BaseRequest is passed. The
                // transaction type for validation is taken from the response itself.
                var transactionResponse = _responseHandler.ProcessTransactionResponse(response, new BaseRequest());
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in GetLastTransaction: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        /// <summary>
        /// Returns the raw response data of the last transaction.
        /// This method is optional.
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            // Uses the same stored id as GetLastTransactionAsync.
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");

            try
            {
                //Get settings
                var settingsService = _eam.GetSettingsService();

                //Create classes
                var requestHandler = new RequestHandler(_eam);
                var _responseHandler = new ResponseHandler(_eam);

                //Fetch last transaction id
                var lastTransactionId = _eam.keyValueStoreService.GetString(SettingType.SaleId.ToString());

                //Create and send last transaction request
                var message = requestHandler.CreateGetTransactionRequest(lastTransactionId);
                var response = await _eam.dal.Send(settingsService, message);

                //Check status code response and get last transaction
                _responseHandler.ProcessStatusCode(response, ProgressUpdate);

                // The body is returned unparsed after the status check.
                return response.Content;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in GetLastTransactionRaw: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        /// <summary>
        /// Called if point of sale software needs to for report functionality.
        /// </summary>
        /// <returns>async ReportResponse</returns>
        public async Task<ReportResponse> XReportAsync()
        {
            // Differs from ZReportAsync only in the ReceiptType sent.
            _pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");

            try
            {
                //Get settings
                var settingsService = _eam.GetSettingsService();

                //Create classes
                var requestHandler = new RequestHandler(_eam);
                var _responseHandler = new ResponseHandler(_eam);

                //Create and send report request
                var message = requestHandler.CreateReportRequest(ReceiptType.XReport);
                var response = await _eam.dal.Send(settingsService, message);

                //Check status code response and get report
                _responseHandler.ProcessStatusCode(response, ProgressUpdate);

                var reportResponse = _responseHandler.ProcessReportResponse(response);
                // The whole report is written at DEBUG level.
                _pluginLogger.Log(LoggingLevel.DEBUG, "Report: " + reportResponse.ToString());

                return reportResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in XReport: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", e);
            }
        }

        /// <summary>
        /// Called if point of sale software needs to for report functionality.
        /// </summary>
        /// <returns></returns>
        public async Task<ReportResponse> ZReportAsync()
        {
            // Differs from XReportAsync only in the ReceiptType sent.
            _pluginLogger.Log(LoggingLevel.INFO, "GetZReportAsync()");

            try
            {
                //Get settings
                var settingsService = _eam.GetSettingsService();

                //Create classes
                var requestHandler = new RequestHandler(_eam);
                var _responseHandler = new ResponseHandler(_eam);

                //Create and send report request
                var message = requestHandler.CreateReportRequest(ReceiptType.ZReport);
                var response = await _eam.dal.Send(settingsService, message);
               
                //Check status code response and get report
                _responseHandler.ProcessStatusCode(response, ProgressUpdate);

                var reportResponse = _responseHandler.ProcessReportResponse(response);
                _pluginLogger.Log(LoggingLevel.DEBUG, "Report: " + reportResponse.ToString());

                return reportResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in ZReport: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }
    }
}
