/*
 * Handles the callbacks of one admin operation on the terminal and turns its outcome into a bool
 * on TCS: true on success, false on failure or timeout. While the operation runs, display and
 * input prompts are logged, a password prompt is answered from SettingsService, and each print
 * request becomes a Receipt that is kept as the latest one and also added to a growing list. TCS
 * and SettingsService are set from outside and must be assigned before the operation starts,
 * because the callbacks use them without a null check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Response;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Listeners
{
    class AdminResultListener : IAdminResultListener
    {
        /// <summary>
        /// Completed once with the outcome; TrySetResult ignores any later result, so a timeout
        /// arriving after success does not change it.
        /// </summary>
        public TaskCompletionSource<bool> TCS { get; set; }

        /// <summary>The settings the merchant password is read from when the terminal asks for one.</summary>
        public ISettingsService SettingsService { get; set; }

        /// <summary>
        /// Most recent receipt from OnPrintRequest; null until the first print request.
        /// </summary>
        private Receipt receipt;
        private readonly PluginLogger _pluginLogger;
        public Receipt GetReceipt()
        {
            return receipt;
        }
        /// <summary>
        /// Returns the listener's own list, not a copy, so later print requests show up in a list
        /// the caller already holds.
        /// </summary>
        public List<Receipt> GetReceiptList()
        {
            return receiptList;
        }
        /// <summary>
        /// Receipts accumulate in arrival order and are never cleared, so reusing one listener for
        /// several operations mixes their receipts.
        /// </summary>
        private readonly List<Receipt> receiptList = new List<Receipt>();
        public AdminResultListener(PluginLogger pluginLogger)
        {
            this._pluginLogger = pluginLogger;
        }

        public void OnSuccess(AdminResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "AdminResultListener.OnSuccess");
            TCS.TrySetResult(true);
        }

        public void OnFailure(AdminFailureResult result)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "AdminResultListener.OnFailure");
            _pluginLogger.Log(LoggingLevel.ERROR, result.Error + ": " + result.AdditionalReason);
            TCS.TrySetResult(false);
        }

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "AdminResultListener.OnDisplayRequest");
            foreach (DisplayOutput output in requestData.DisplayOutput)
            {
                DisplayContent content = output.Content;
                // Only plain-text outputs are logged; any other format is skipped.
                if (output.Content.Format == DisplayFormatType.PLAINTEXT)
                {
                    string displayText = content.Text.PlainText;
                    _pluginLogger.Log(LoggingLevel.TRACE, displayText);
                }
            }
        }

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "AdminResultListener.OnInputRequest");
            DisplayContent output = requestData.DisplayOutput.Content;
            if (output.Format == DisplayFormatType.PLAINTEXT)
            {
                string receiptText = output.Text.PlainText;
                _pluginLogger.Log(LoggingLevel.TRACE, "ReceiptText: " + receiptText);
            }
            // Any input command other than PASSWORD gets no answer from this listener.
            if (requestData.InputCommand == InputCommandType.PASSWORD)
            {
                // The terminal asks for the merchant password; it is answered with the configured one.
                inputReceiver.InputText(SettingsService.GetValueString(SettingType.Password));
            }
        }

        public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "AdminResultListener.OnInputRequestAborted");
        }

        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "AdminResultListener.OnPrintRequest");
            // Reads the print content as plain text; the receipt is stored before success is
            // reported back to the terminal.
            receipt = ReceiptBuilder.CreateReceipt(requestData.DocumentType, requestData.Content.Text.PlainText, true);
            receiptList.Add(receipt);
            printReceiver.PrintSuccess();
        }

        public void OnTimeout(TimeoutReason timeputReason)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "AdminResultListener.OnTimeout");
            TCS.TrySetResult(false);
        }
    }
}
