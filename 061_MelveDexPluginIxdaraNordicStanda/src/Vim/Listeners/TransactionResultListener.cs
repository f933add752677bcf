using System;
using System.Threading.Tasks;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Response;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Listeners
{
    /// <summary>
    /// Follows one sale, refund or reversal: answers the terminal's password prompt, hands a
    /// signature prompt back to the till (ConfirmationNeeded, InputReceiver), and turns the final
    /// result into a TransactionResponse; read transactionResponse only after TCS completes.
    /// </summary>
    class TransactionResultListener : ITransactionResultListener
    {
        public TaskCompletionSource<bool> TCS { get; set; }
        public TransactionResponse transactionResponse;

        /// <summary>The merchant password given to the terminal when it asks for one.</summary>
        public string Password { get; set; }

        /// <summary>The terminal's service id of the last transaction.</summary>
        public string ServiceId { get; private set; }

        /// <summary>Where the till's answer to a pending confirmation goes.</summary>
        public IInputReceiver InputReceiver { get; private set; }

        /// <summary>True while the terminal waits for the till to confirm the signature.</summary>
        public bool ConfirmationNeeded { get; private set; }

        private readonly PluginLogger _pluginLogger;
        private EFTProgressUpdate _progressUpdate;

        public TransactionResultListener(PluginLogger pluginLogger)
        {
            this._pluginLogger = pluginLogger;
        }

        public void SetProgressUpdateEvent(EFTProgressUpdate progressUpdate)
        {
            _progressUpdate = progressUpdate;
        }

        public void OnSuccess(TransactionResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionResultListener.OnSuccess");
            ConfirmationNeeded = false;
            ServiceId = result.ServiceId;
            try
            {
                transactionResponse = TransactionResponseBuilder.BuildSuccessfulTransactionResponse(result, _pluginLogger);
                _pluginLogger.Log(LoggingLevel.TRACE, transactionResponse.ToString());
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.ToString());
                transactionResponse = new TransactionResponse
                {
                    ResultCode = ResultCode.Error,
                    EftMessage = "Unexpected result received"
                };
            }
            finally
            {
                TCS.TrySetResult(true);
            }
        }

        public void OnFailure(TransactionFailureResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionResultListener.OnFailure");
            ConfirmationNeeded = false;
            ServiceId = result.ServiceId;
            try
            {
                transactionResponse = TransactionResponseBuilder.BuildUnSuccessfulTransactionResponse(result, _pluginLogger);
                _pluginLogger.Log(LoggingLevel.TRACE, transactionResponse.ToString());
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.ToString());
                transactionResponse = new TransactionResponse
                {
                    ResultCode = ResultCode.Error,
                    EftMessage = "Unexpected result received"
                };
            }
            finally
            {
                TCS.TrySetResult(false);
            }
        }

        public void OnTimeout(TimeoutReason reason)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionResultListener.OnTimeout");
            ConfirmationNeeded = false;
            transactionResponse = new TransactionResponse
            {
                ResultCode = ResultCode.Error,
                EftMessage = "Timeout occurred"
            };
            TCS.TrySetResult(false);
        }

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionResultListener.OnDisplayRequest");
            foreach (DisplayOutput output in requestData.DisplayOutput)
            {
                if (output.Content.Format == DisplayFormatType.PLAINTEXT)
                {
                    _progressUpdate?.Invoke(output.Content.Text.PlainText);
                }
            }
        }

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionResultListener.OnInputRequest");
            var promptText = requestData.DisplayOutput?.Content?.Text?.PlainText ?? string.Empty;
            if (requestData.InputCommand == InputCommandType.PASSWORD)
            {
                // The terminal asks for the merchant password; it is answered at once.
                inputReceiver.InputText(Password);
                return;
            }

            // A confirmation (the signature) is the till's to give: the transaction call returns
            // with the prompt, and VerifySignatureAsync answers through InputReceiver.
            InputReceiver = inputReceiver;
            ConfirmationNeeded = true;
            _progressUpdate?.Invoke(promptText);
            transactionResponse = new TransactionResponse
            {
                ResultCode = ResultCode.Success,
                AuthorizationStatus = AuthorizationStatus.Pending,
                EftMessage = promptText
            };
            TCS.TrySetResult(true);
        }

        public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionResultListener.OnInputRequestAborted");
            ConfirmationNeeded = false;
        }

        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TransactionResultListener.OnPrintRequest");
            // The receipts come with the result; nothing is printed here.
            printReceiver.PrintSuccess();
        }
    }
}
