/*
 * Turns a payment request into one call on the card terminal library, then turns the library's
 * numeric status into either the returned TransactionResult or a logged EFTException.
 * SendAndReceiveAsync does the work. It takes the injected instance or a newly built
 * MadaSdkWrapper for a single call and picks the library method from the request's Operation. It
 * runs that method on a worker thread and passes the status code to CheckTransactionResultCode.
 * The library instance is disposed and the field cleared after every call, so any later call
 * builds a fresh wrapper from the settings service and logger.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Alreza.Contracts;
using System;
using System.Threading.Tasks;
using MelveDex.Plugin.Alreza.Sdk;

namespace MelveDex.Plugin.Alreza
{
    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        /// <summary>
        /// Not readonly: it holds the library instance only for the span of one SendAndReceiveAsync
        /// call and is reset to null afterwards, so a null here means the next call will create a
        /// new MadaSdkWrapper.
        /// </summary>
        private IMadaSdk _madaSdk;


        /// <summary>
        /// Leaves _madaSdk null, so the first SendAndReceiveAsync builds a MadaSdkWrapper itself.
        /// </summary>
        public Dal(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }


        /// <summary>
        /// Accepts a ready IMadaSdk instance, which serves only the first SendAndReceiveAsync; that
        /// call disposes it and clears the field, and later calls fall back to building a
        /// MadaSdkWrapper.
        /// </summary>
        internal Dal(ISettingsService settingsService, IPluginLogger pluginLogger, IMadaSdk madaSdk)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            _madaSdk = madaSdk;
        }


        public Task SendAsync(Request requestObject)
        {
            return Task.CompletedTask;
        }


        public Task<TransactionResult> ReceiveAsync()
        {
            return Task.FromResult(new TransactionResult());
        }


        public async Task<TransactionResult> SendAndReceiveAsync(Request requestObject)
        {
            // The using statement captures the instance chosen here, so clearing _madaSdk later
            // inside the block does not stop that same instance from being disposed when the block
            // ends, whether it returns or throws.
            using (_madaSdk ?? (_madaSdk = new MadaSdkWrapper(_settingsService, _pluginLogger)))
            {
                try
                {
                // The library methods return their tuple synchronously, so the call runs on a
                // thread-pool thread while the caller awaits it; exceptions thrown inside the
                // lambda, including the unsupported-operation one, surface at this await.
                return await Task.Run(() =>
                {
                    (int transactionCode, TransactionResult transactionResult) = (0, new TransactionResult());

                    // Every branch either assigns the tuple or throws, so the starting value of
                    // (0, empty result) is never what comes back. Refund and Void both go to the
                    // library's Refund call with the RRN and original transaction date, so a Void
                    // is sent exactly like a refund of the same amount.
                    switch (requestObject.Operation)
                    {
                        case Operation.Purchase:
                            (transactionCode, transactionResult) = _madaSdk.Purchase(requestObject.Amount, requestObject.EcrNumber);
                            break;
                        case Operation.Refund:
                        case Operation.Void:
                            (transactionCode, transactionResult) = _madaSdk.Refund(requestObject.Amount, requestObject.RrnNumber, requestObject.EcrNumber, requestObject.TransactionDate);
                            break;
                        case Operation.ZReport:
                            (transactionCode, transactionResult) = _madaSdk.Reconciliation();
                            break;
                        case Operation.GetLastTransaction:
                            (transactionCode, transactionResult) = _madaSdk.ReSendLastCommand();
                            break;
                        default:{
                            var message = $"Operation {requestObject.Operation} is not supported.";
                            _pluginLogger.Log(LoggingLevel.ERROR, message);
                            throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, message);
                        }
                    }

                    _madaSdk = null; // so that it gets re-initialized as the App won't be aware of the changes and would send pointless requests
                    
                    // Runs after the field is cleared, so a non-zero code that throws here still
                    // leaves no stale instance behind; only code 0 lets transactionResult be
                    // returned.
                    CheckTransactionResultCode(transactionCode);

                    return transactionResult;
                });
                }
                finally
                {
                    // Covers the paths the lambda's own reset never reaches, such as an exception
                    // from the library call or from the unsupported-operation branch.
                    _madaSdk = null;
                }
            }
        }


        /// <summary>
        /// Maps the library status code onto a logged EFTException. Code 0 returns normally, the
        /// negative codes -1 to -5 report library or port communication failures, and the positive
        /// codes report terminal, card or network conditions. Each failure is logged at ERROR with
        /// the same text it throws.
        /// </summary>
        private void CheckTransactionResultCode(int responseCode)
        {
            switch (responseCode)
            {
                case -1:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Library failed");
                    throw new EFTException("Library failed");
                case -2:
                    _pluginLogger.Log(LoggingLevel.ERROR, "No Response Received");
                    throw new EFTException("No Response Received");
                case -3:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unable to open port");
                    throw new EFTException("Unable to open port");
                case -4:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Acknowledgement failed");
                    throw new EFTException("Acknowledgement failed");
                case -5:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Wrong buffer");
                    throw new EFTException("Wrong buffer");
                case 0:
                    return;
                case 1:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Terminal TMS not loaded");
                    throw new EFTException("Terminal TMS not loaded");
                case 2:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Blocked card");
                    throw new EFTException("Blocked card");
                case 3:
                    _pluginLogger.Log(LoggingLevel.ERROR, "No active application found");
                    throw new EFTException("No active application found");
                case 4:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Card read error");
                    throw new EFTException("Card read error");
                case 5:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Insert card only");
                    throw new EFTException("Insert card only");
                case 6:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Maximum amount limit exceeded");
                    throw new EFTException("Maximum amount limit exceeded");
                case 7:
                    _pluginLogger.Log(LoggingLevel.ERROR, "PIN Quit");
                    throw new EFTException("PIN Quit");
                case 8:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Operation cancelled by the user.");
                    throw new EFTException("Operation cancelled by the user.");
                case 9:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Data Error");
                    throw new EFTException("Data Error");
                case 10:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Card scheme not supported");
                    throw new EFTException("Card scheme not supported");
                case 11:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Terminal busy");
                    throw new EFTException("Terminal busy");
                case 12:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Out of paper");
                    throw new EFTException("Out of paper");
                case 13:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Nothing to reconcile.");
                    throw new EFTException("Nothing to reconcile.");
                case 14:
                    _pluginLogger.Log(LoggingLevel.ERROR, "De-SAF Processing");
                    throw new EFTException("De-SAF Processing");
                case 15:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Transaction not allowed");
                    throw new EFTException("Transaction not allowed");
                case 16:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Transaction timed out while waiting");
                    throw new EFTException("Transaction timed out while waiting");
                case 17:
                    _pluginLogger.Log(LoggingLevel.ERROR, "LAN cable not connected");
                    throw new EFTException("LAN cable not connected");
                case 18:
                    _pluginLogger.Log(LoggingLevel.ERROR, "SIM not present in device");
                    throw new EFTException("SIM not present in device");
                case 19:
                    _pluginLogger.Log(LoggingLevel.ERROR, "GPRS down in device");
                    throw new EFTException("GPRS down in device");
                case 22:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Reconciliation failed");
                    throw new EFTException("Reconciliation failed");
                case 24:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Magstripe not allowed");
                    throw new EFTException("Magstripe not allowed");
                case 25:
                    _pluginLogger.Log(LoggingLevel.ERROR, "DE-SAF failed");
                    throw new EFTException("DE-SAF failed");
                case 26:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Transaction not found");
                    // Codes 26 and 27 carry a specific error code (TransactionNotFound,
                    // InvalidOperation) so the caller can tell them apart; the other listed codes
                    // use the message-only constructor.
                    throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
                case 27:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Transaction reversal not allowed");
                    throw new EFTException(EFTException.EFTErrorCode.InvalidOperation, "Transaction reversal not allowed");
                case 28:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Refund PAN does not match");
                    throw new EFTException("Refund PAN does not match");
                case 29:
                    _pluginLogger.Log(LoggingLevel.ERROR, "WiFi network is down");
                    throw new EFTException("WiFi network is down");
                case 30:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Invalid password");
                    throw new EFTException("Invalid password");
                case 32:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Network is down");
                    throw new EFTException("Network is down");
                case 34:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Supervisor password quit");
                    throw new EFTException("Supervisor password quit");
                // Any code without its own case lands here, including gaps in the sequence: for
                // example 20, 23 or -6 all become an Unknown error with the generic message.
                default:
                    _pluginLogger.Log(LoggingLevel.ERROR, "An error occurred while processing the request.");
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, 
                        "An error occurred while processing the request.");
            }
        }
    }
}
